/*
 * Wraps an instrument gate as an adjustable object whose Enabled value is kept locally and applied
 * to the gate when set. Enabled reads false until it is set, whatever the gate's state.
 */
using System;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf
{
    public class Gate : AdjustableBase<IGate>, IDisposable
    {
        private IGate _gate;
        
        private bool _gateEnabled;
        private bool _gateAbsoluteMode;
        private double _gateLength;
        private double _gateStart;
        private int _gateThreshold;

        public Gate(IGate gate) : base(gate)
        {
            _gate = gate;
        }

        public bool Enabled
        {
            get
            {
                return _gateEnabled;
            }
            set
            {
                // The lambda passed to SetProperty is what applies the new value to the instrument
                // gate.
                SetProperty(ref _gateEnabled, value, () => 
                {
                    _gate.Enable(value);
                });
            }
        }
    }
}
