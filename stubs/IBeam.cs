// Stand-in of the instrument SDK: a simulated beam in memory, with its gates and its one TCG.
using System;
using System.Linq;

namespace OlympusNDT.Instrumentation.NET
{
    public class IBeam
    {
        public enum SumGainMode { Automatic, Manual }

        private readonly ITcg _tcg = new ITcg();

        internal IBeam(uint gateCount)
        {
            this.Gates = Enumerable.Range(0, (int)gateCount).Select(j => new IGate()).ToArray();
        }

        internal IGate[] Gates { get; }

        /// <summary>
        /// Every call answers the beam's one TCG.
        /// </summary>
        public ITcg GetTcg() => this._tcg;

        public IGateCollection GetGateCollection() => new IGateCollection(this.Gates);
    }

    public class IBeamFormation : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class IGateCollection : IDisposable
    {
        private readonly IGate[] _gates;

        internal IGateCollection(IGate[] gates)
        {
            this._gates = gates;
        }

        public uint GetCount() => (uint)this._gates.Length;

        public IGate GetGate(uint index) => this._gates[index];

        public void Dispose()
        {
        }
    }

    public class IGate
    {
        private bool _enabled;

        /// <summary>
        /// Start in nanoseconds from the A-scan synchro.
        /// </summary>
        internal double Start { get; } = 0.0;

        public void Enable(bool enabled)
        {
            this._enabled = enabled;
        }

        public bool IsEnabled() => this._enabled;
    }
}
