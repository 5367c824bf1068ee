/*
 * Mirrors the point collection of an ITcg in the observable _TcgPoints list and keeps the two in
 * step. The constructor loads the instrument's points. After that, adding items to the list adds
 * them to the instrument, and clearing the list removes all of them there. Remove, replace and
 * move throw, so callers clear the list and add the points again. Type and Enabled are read from
 * the instrument until a value is held locally. Changing Type reloads the list when the instrument
 * reports adjustments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf
{
    public class Tcg : AdjustableBase<ITcg>, IDisposable
    {
        protected ITcg _tcg;
        public ObservableCollection<TcgPoint> _TcgPoints = new ObservableCollection<TcgPoint>();
        /// <summary>
        /// Records each point that the collection handler has added to the instrument.
        /// </summary>
        private List<TcgPoint> _disposableTcgPoints = new List<TcgPoint>();

        private Nullable<ITcg.Type> _tcgType;
        private Nullable<bool> _tcgEnabled;


        public Tcg(ITcg tcg) : base(tcg)
        {
            _tcg = tcg;
            _TcgPoints.CollectionChanged += TcgPoints_CollectionChanged;
            RefreshTcgPointCollection();
        }

        private void TcgPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A point-collection handle is taken for each change and disposed when the handler
            // returns.
            using (ITcgPointCollection tcgPointCollection = _tcg.GetTcgPointCollection())
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Reset:
                        tcgPointCollection.RemoveAll();
                        break;
                    case NotifyCollectionChangedAction.Add:
                        // Each new point is sent with its position and gain. The returned key is
                        // its index in the instrument collection, which is used to bind the local
                        // point and apply the feedback.
                        foreach (object item in e.NewItems)
                        {
                            TcgPoint tcgPoint = item as TcgPoint;
                            using (IAdjustedParameterCollection adjustmentFeedback = tcgPointCollection.AddTcgPointEx(tcgPoint.Position, tcgPoint.Gain))
                            {
                                ulong index = adjustmentFeedback.GetObjectKey();
                                // On this key the handler returns at once. For example, if two
                                // points are added in one change and the first gets uint.MaxValue,
                                // the second is never sent and neither point is recorded.
                                if (index == uint.MaxValue)
                                {
                                    return;
                                }
                                tcgPoint.SetTcgPoint(tcgPointCollection.GetTcgPoint((uint)index));
                                tcgPoint.ApplyAdjustments(adjustmentFeedback);
                            }
                            _disposableTcgPoints.Add(tcgPoint);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                    case NotifyCollectionChangedAction.Move:
                        throw new NotImplementedException("Only supported behavior is to reset and re-add each item.");
                    default:
                        break;
                }
            }
        }

        private void RefreshTcgPointCollection()
        {
            // Detached so clearing the local points keeps them on the instrument, and loading the
            // instrument's points does not add them to the instrument again. The dropped points
            // are released.
            _TcgPoints.CollectionChanged -= TcgPoints_CollectionChanged;
            foreach (TcgPoint tcgPoint in _TcgPoints)
            {
                tcgPoint.Dispose();
            }
            _TcgPoints.Clear();
            using (ITcgPointCollection tcgColl = _tcg.GetTcgPointCollection())
            {              
                // Points are read by index from 0 to count minus 1; a count of 3 reads indices 0,
                // 1 and 2.
                uint colCount = tcgColl.GetCount();
                for(uint i = 0; i < colCount; i++)
                {
                    _TcgPoints.Add(new TcgPoint(tcgColl.GetTcgPoint(i)));
                }
            }
            _TcgPoints.CollectionChanged += TcgPoints_CollectionChanged;
        }

        public virtual ITcg.Type Type
        {
            get
            {
                // A locally held type takes precedence; otherwise the instrument is asked on each
                // read.
                return _tcgType.HasValue ? (ITcg.Type)_tcgType : _tcg.GetTcgType();
            }
            set
            {
                SetPropertyEx(ref _tcgType, value, (t) =>
                {
                    using (IAdjustedParameterCollection adjustmentFeedback = _tcg.SetTcgType(t))
                    {
                        // The list is reloaded only when the type change adjusts other parameters;
                        // the reload disposes and replaces the current point wrappers.
                        if (adjustmentFeedback.GetCount() > 0)
                        {
                            RefreshTcgPointCollection();
                        }
                    }
                });
            }
        }

        public bool Enabled
        {
            get
            {
                return _tcgEnabled.HasValue ? _tcgEnabled.Value : _tcg.IsEnabled();
            }
            set
            {
                SetPropertyEx(ref _tcgEnabled, value, (e) =>
                {
                    _tcg.Enable(e);
                });
            }
        }
    }
}
