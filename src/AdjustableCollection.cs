/*
 * An observable list that lets adjustment feedback reach its items by position; an out-of-range
 * index throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.ObjectModel;

namespace OlympusNDT.Instrumentation.Wpf {
    public class AdjustableCollection<T> : ObservableCollection<T>, IAdjustableCollection where T : IAdjustableBase
    {
        public Type GetAdjustableType() {
            return typeof(T);
        }

        public IAdjustableBase GetAdjustableObject(int index)
        {
            return this[index];
        }
    }

}
