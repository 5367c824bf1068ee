/*
 * Checks that changes made through a BeamSet reach the IBeamSet it wraps, and that values
 * depending on them are read back. Each test builds a new instrument with two beams of two gates
 * each, as the loops and the count of four below assume. It wraps that instrument, changes a
 * property on the wrapper, and then reads the instrument directly to compare. The using blocks
 * dispose the wrapper and any settings handle taken beside it.
 */
using System.Collections.Generic;
using System.Linq;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

namespace Instrumentation.Wpf.Tests
{
    public class BeamSetTests
    {
        [Fact]
        public void SamplingDecimationFactorIsSentAndTheResolutionReread()
        {
            IBeamSet instrument = new IBeamSet("Test", 2, 2);
            using (BeamSet beamSet = new BeamSet(instrument))
            using (IDigitizingSettings settings = instrument.GetDigitizingSettings())
            {
                ITimeSettings timeSettings = settings.GetTimeSettings();
                // The value is captured before the change so the checks below can show that the
                // instrument's resolution moved after decimation.
                double before = beamSet.AscanSamplingResolution;

                beamSet.SamplingDecimationFactor = ITimeSettings.SamplingDecimationFactor.Four;

                // These check three things in turn: the factor reached the instrument, the
                // instrument's resolution differs from the earlier value, and the wrapper now
                // reports that new value.
                Assert.Equal(ITimeSettings.SamplingDecimationFactor.Four, timeSettings.GetSamplingDecimationFactor());
                Assert.NotEqual(before, timeSettings.GetAscanSamplingResolution());
                Assert.Equal(timeSettings.GetAscanSamplingResolution(), beamSet.AscanSamplingResolution);
                // The filter handle is taken once, so Dispose releases every one handed out.
                Assert.Same(beamSet.DigitalBandPassFilter, beamSet.DigitalBandPassFilter);
            }
        }

        [Fact]
        public void GateEnabledReachesItsOwnInstrumentGate()
        {
            IBeamSet instrument = new IBeamSet("Test", 2, 2);
            using (BeamSet beamSet = new BeamSet(instrument))
            {
                // Only the second gate of the second beam is set, so a write that lands on the
                // wrong beam or gate index fails one of the four checks below.
                beamSet._Beams[1]._Gates[1].Enabled = true;

                for (uint k = 0; k < 2; ++k)
                {
                    using (IGateCollection gates = instrument.GetBeam(k).GetGateCollection())
                    {
                        for (uint j = 0; j < 2; ++j)
                        {
                            // Expected true only at k = 1, j = 1; the other three gates must still
                            // read disabled.
                            Assert.Equal(k == 1 && j == 1, gates.GetGate(j).IsEnabled());
                        }
                    }
                }
            }
        }

        [Fact]
        public void AnAdjustedNonDoubleIsRereadAndEveryReportedNameNotified()
        {
            IBeamSet instrument = new IBeamSet("Test", 2, 2);
            using (BeamSet beamSet = new BeamSet(instrument))
            using (IDigitizingSettings settings = instrument.GetDigitizingSettings())
            {
                List<string> changed = new List<string>();
                // Every property name raised is recorded, so one change can be seen to notify
                // several names.
                beamSet.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                // The wrapper must not keep 0. The checks below require a nonzero value equal to
                // what the instrument reports, so the wrapper rereads the factor after sending it.
                beamSet.AscanCompressionFactor = 0;
                beamSet.SamplingDecimationFactor = ITimeSettings.SamplingDecimationFactor.Two;

                Assert.NotEqual(0, beamSet.AscanCompressionFactor);
                Assert.Equal(settings.GetTimeSettings().GetAscanCompressionFactor(), beamSet.AscanCompressionFactor);
                Assert.Contains("AscanCompressionFactor", changed);
                Assert.Contains("AscanSamplingResolution", changed);
            }
        }

        [Fact]
        public void NestedFeedbackReachesEachBeamAndGate()
        {
            using (BeamSet beamSet = new BeamSet(new IBeamSet("Test", 2, 2)))
            {
                // The Same check confirms that the property returns one stable object, so the
                // later NotSame check shows that the Tcg was replaced rather than merely read
                // twice.
                Tcg[] before = beamSet._Beams.Select(beam => beam.Tcg).ToArray();
                Assert.Same(before[0], beamSet._Beams[0].Tcg);
                // Keyed by sender, so a gate that raises Start more than once still counts once; 2
                // beams × 2 gates gives the expected 4.
                HashSet<object> startsReported = new HashSet<object>();
                foreach (Gate gate in beamSet._Beams.SelectMany(beam => beam._Gates))
                {
                    gate.PropertyChanged += (s, e) => { if (e.PropertyName == "Start") startsReported.Add(s); };
                }

                beamSet.SamplingDecimationFactor = ITimeSettings.SamplingDecimationFactor.Two;
                beamSet.AscanSynchroMode = ITimeSettings.AscanSynchroMode.Interface;

                for (int k = 0; k < 2; ++k)
                {
                    Assert.NotSame(before[k], beamSet._Beams[k].Tcg);
                }
                Assert.Equal(4, startsReported.Count);
            }
        }
    }
}
