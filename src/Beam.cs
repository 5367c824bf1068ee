/*
 * Wraps a device beam and builds a Tcg wrapper and one Gate wrapper per device gate through the
 * factories given to the constructor, or through NewGate and NewTcg by default. The gates are
 * registered as child type 2, so nested gate feedback reaches them by index. The Tcg is rebuilt
 * through the factory when feedback marks it stale.
 */
using System;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf {
    public class Beam : AdjustableBase<IBeam>, IDisposable
    {

        public delegate Gate GateInstanciator(IGate gate);
        public delegate Tcg TcgInstanciator(ITcg tcg);

        private TcgInstanciator _tcgInstanciator;
        private Double _beamGain;
        private Double _beamAscanStart;
        private Double _beamAscanLength;
        private Double _beamSumGain;
        private IBeam.SumGainMode _beamSumGainMode;
        private Double _beamRecurrence;
        private IBeamFormation _disposableBeamFormation;
        private Tcg _disposableTcg;
        private UInt32 _beamAscanSampleQuantity;

        public static Gate NewGate(IGate gate)
        {
            return new Gate(gate);
        }

        public static Tcg NewTcg(ITcg tcg)
        {
            return new Tcg(tcg);
        }


        /// <summary>
        /// Compares against the wrapped device beam, so a caller holding an IBeam can find its
        /// wrapper.
        /// </summary>
        public virtual bool Equals(IBeam beam)
        {
            return this._adjustableObject.Equals(beam);
        }

        public Beam(IBeam beam) : this(beam, NewGate, NewTcg) {

        }

        public AdjustableCollection<Gate> _Gates = new AdjustableCollection<Gate>();

        public Beam(IBeam beam, GateInstanciator gateInstanciator, TcgInstanciator tcgInstanciator) : base (beam)
        {
            this._disposableTcg = tcgInstanciator(beam.GetTcg());
            this._tcgInstanciator = tcgInstanciator;

            // The gate collection handle is disposed after the loop; the gates taken from it
            // belong to their wrappers, which Dispose releases.
            using (IGateCollection gateCollection = beam.GetGateCollection()) {
                for (UInt32 k = 0, l = gateCollection.GetCount(); k < l; ++k) {
                    _Gates.Add(gateInstanciator(gateCollection.GetGate(k)));
                }
            }
            RegisterAdjustableChild(2, this._Gates);
        }

        public virtual Tcg Tcg
        {
            get => this.AdjustedProperty(ref this._disposableTcg, () => this._tcgInstanciator(_adjustableObject.GetTcg()));
        }

        public override void Dispose() {
            foreach (Gate gate in _Gates) {
                gate.Dispose();
            }
            this._disposableTcg?.Dispose();
            this._disposableBeamFormation?.Dispose();
        }
    }

}
