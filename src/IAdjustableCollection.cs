/*
 * Declares a contract for objects that take adjusted-parameter feedback, and one for collections
 * that expose such objects by index along with their element type.
 */
using System;

namespace OlympusNDT.Instrumentation.Wpf
{
    public interface IAdjustableBase
    {
        void ApplyAdjustments(NET.IAdjustedParameterCollection adjustments);
    }

    public interface IAdjustableCollection
    {
        Type GetAdjustableType();

        IAdjustableBase GetAdjustableObject(int index);
    }
}
