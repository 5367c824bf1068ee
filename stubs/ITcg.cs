// Stand-in of the instrument SDK: a simulated TCG curve in memory, which clamps its points to the
// limits of its type.
using System;
using System.Collections.Generic;

namespace OlympusNDT.Instrumentation.NET
{
    public class ITcg
    {
        public enum Type { Analog, Digital }

        internal const int MaximumPointCount = 16;

        private Type _type = Type.Analog;
        private bool _enabled;

        internal List<ITcgPoint> Points { get; } = new List<ITcgPoint>();

        /// <summary>
        /// Each type has its own maximum gain, in dB.
        /// </summary>
        internal double MaximumGain => this._type == Type.Analog ? 40.0 : 24.0;

        public Type GetTcgType() => this._type;

        /// <summary>
        /// Gains above the new type's maximum are lowered to it, and each one lowered is reported.
        /// </summary>
        public IAdjustedParameterCollection SetTcgType(Type type)
        {
            this._type = type;
            IAdjustedParameterCollection feedback = new IAdjustedParameterCollection();
            foreach (ITcgPoint point in this.Points)
            {
                if (point.GetGain() > this.MaximumGain)
                {
                    point.SetGain(this.MaximumGain);
                    feedback.Add("Gain", this.MaximumGain);
                }
            }
            return feedback;
        }

        public bool IsEnabled() => this._enabled;

        public void Enable(bool enabled)
        {
            this._enabled = enabled;
        }

        public ITcgPointCollection GetTcgPointCollection() => new ITcgPointCollection(this);
    }

    public class ITcgPointCollection : IDisposable
    {
        private readonly ITcg _tcg;

        internal ITcgPointCollection(ITcg tcg)
        {
            this._tcg = tcg;
        }

        public uint GetCount() => (uint)this._tcg.Points.Count;

        public ITcgPoint GetTcgPoint(uint index) => this._tcg.Points[(int)index];

        /// <summary>
        /// Appends a point with the position and gain clamped, and reports the values used under
        /// the new point's index; a full curve adds nothing and reports key uint.MaxValue.
        /// </summary>
        public IAdjustedParameterCollection AddTcgPointEx(double position, double gain)
        {
            if (this._tcg.Points.Count >= ITcg.MaximumPointCount)
            {
                return new IAdjustedParameterCollection();
            }
            ITcgPoint point = new ITcgPoint();
            point.SetPosition(Math.Max(position, 0.0));
            point.SetGain(Math.Clamp(gain, 0.0, this._tcg.MaximumGain));
            this._tcg.Points.Add(point);
            return new IAdjustedParameterCollection(0, (ulong)(this._tcg.Points.Count - 1))
                .Add("Position", point.GetPosition())
                .Add("Gain", point.GetGain());
        }

        public void RemoveAll()
        {
            this._tcg.Points.Clear();
        }

        public void Dispose()
        {
        }
    }

    public class ITcgPoint
    {
        private double _position;
        private double _gain;

        public double GetPosition() => this._position;

        public void SetPosition(double position)
        {
            this._position = position;
        }

        public double GetGain() => this._gain;

        public void SetGain(double gain)
        {
            this._gain = gain;
        }
    }
}
