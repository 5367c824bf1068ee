/*
 * Wraps one instrument point, keeping gain and position once they are read or set. A point made
 * without an instrument object reads 0 and keeps set values only locally until Tcg binds it
 * through SetTcgPoint after adding it to the instrument.
 */
using System;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf
{
    public class TcgPoint : AdjustableBase<ITcgPoint>, IDisposable
    {
        private Nullable<double> _pointGain;
        private Nullable<double> _pointPosition;

        public TcgPoint(ITcgPoint tcgPoint) : base(tcgPoint)
        {
        }

        public TcgPoint() : base(null)
        {
        }

        /// <summary>
        /// Only the adjustable object is replaced; values already held stay, so what the getters
        /// returned before binding is kept.
        /// </summary>
        internal void SetTcgPoint(ITcgPoint tcgPoint)
        {
            _adjustableObject = tcgPoint;
        }

        public virtual double Gain
        {
            get
            {
                if (!_pointGain.HasValue)
                {
                    // With no instrument object, 0 is returned and nothing is stored, so the first
                    // read after binding fetches the value from the instrument.
                    if(_adjustableObject != null)
                        _pointGain = _adjustableObject.GetGain();
                    else 
                        return 0;
                }
                return _pointGain.Value;
            }
            set
            {
                SetPropertyEx(ref _pointGain, value, (g) =>
                {
                    // The null-conditional call skips the instrument when the point is not yet
                    // bound.
                    _adjustableObject?.SetGain(g);
                });
            }
        }

        public virtual double Position
        {
            get
            {
                if (!_pointPosition.HasValue)
                {
                    // As with Gain, an unbound point reads 0 without storing a value.
                    if (_adjustableObject != null)
                        _pointPosition = _adjustableObject.GetPosition();
                    else
                        return 0;
                }
                return _pointPosition.Value;
            }
            set
            {
                SetPropertyEx(ref _pointPosition, value, (p) =>
                {
                    _adjustableObject?.SetPosition(p);
                });
            }
        }
    }
}
