// Stand-in of the instrument SDK: a simulated beam set in memory, its beams and its digitizing and
// pulsing settings, which answer the feedback a change causes.
using System;
using System.Linq;

namespace OlympusNDT.Instrumentation.NET
{
    public class IBeamSet
    {
        private readonly string _name;
        private readonly IBeam[] _beams;
        private readonly IDigitizingSettings _digitizingSettings;
        private readonly IPulsingSettings _pulsingSettings = new IPulsingSettings();

        /// <summary>
        /// A program gets its beam sets from the SDK's configuration calls, which the library
        /// never makes; this one builds them directly.
        /// </summary>
        public IBeamSet(string name, uint beamCount, uint gateCount)
        {
            this._name = name;
            this._beams = Enumerable.Range(0, (int)beamCount).Select(k => new IBeam(gateCount)).ToArray();
            this._digitizingSettings = new IDigitizingSettings(new ITimeSettings(this._beams));
        }

        public string GetName() => this._name;

        public uint GetBeamCount() => (uint)this._beams.Length;

        public IBeam GetBeam(uint index) => this._beams[index];

        public IDigitizingSettings GetDigitizingSettings() => this._digitizingSettings;

        public IPulsingSettings GetPulsingSettings() => this._pulsingSettings;
    }

    /// <summary>
    /// Settings handles answer the beam set's own state; disposing one leaves that state alone.
    /// </summary>
    public class IDigitizingSettings : IDisposable
    {
        private readonly IAmplitudeSettings _amplitudeSettings = new IAmplitudeSettings();
        private readonly IFilterSettings _filterSettings = new IFilterSettings();
        private readonly ITimeSettings _timeSettings;

        internal IDigitizingSettings(ITimeSettings timeSettings)
        {
            this._timeSettings = timeSettings;
        }

        public IAmplitudeSettings GetAmplitudeSettings() => this._amplitudeSettings;

        public IFilterSettings GetFilterSettings() => this._filterSettings;

        public ITimeSettings GetTimeSettings() => this._timeSettings;

        public void Dispose()
        {
        }
    }

    public class IAmplitudeSettings : IDisposable
    {
        public enum AscanDataSize { EightBits, SixteenBits }
        public enum RectificationType { None, Positive, Negative, Full }
        public enum ScalingType { Linear, Logarithmic }

        private AscanDataSize _ascanDataSize = AscanDataSize.EightBits;
        private RectificationType _rectification = RectificationType.Full;

        public AscanDataSize GetAscanDataSize() => this._ascanDataSize;

        /// <summary>
        /// Adjusts nothing else, so the feedback is empty.
        /// </summary>
        public IAdjustedParameterCollection SetAscanDataSize(AscanDataSize ascanDataSize)
        {
            this._ascanDataSize = ascanDataSize;
            return new IAdjustedParameterCollection();
        }

        public RectificationType GetAscanRectification() => this._rectification;

        public IAdjustedParameterCollection SetAscanRectification(RectificationType rectification)
        {
            this._rectification = rectification;
            return new IAdjustedParameterCollection();
        }

        public ScalingType GetScalingType() => ScalingType.Linear;

        public void Dispose()
        {
        }
    }

    public class ITimeSettings : IDisposable
    {
        public enum AscanSynchroMode { Pulse, Interface }
        public enum SamplingDecimationFactor { One = 1, Two = 2, Four = 4, Eight = 8, Sixteen = 16 }
        public enum CscanInterpolationFactor { One = 1, Two = 2 }

        /// <summary>
        /// The digitizer's sampling period in nanoseconds, before decimation.
        /// </summary>
        private const double SamplingPeriod = 10.0;
        private const int MaximumCompressionFactor = 16;

        private readonly IBeam[] _beams;
        private int _compressionFactor = 1;
        private AscanSynchroMode _synchroMode = AscanSynchroMode.Pulse;
        private SamplingDecimationFactor _decimationFactor = SamplingDecimationFactor.One;

        internal ITimeSettings(IBeam[] beams)
        {
            this._beams = beams;
        }

        public int GetAscanCompressionFactor() => this._compressionFactor;

        /// <summary>
        /// Uses the factor clamped to 1..the maximum, and reports it when it differs from the one
        /// asked for.
        /// </summary>
        public IAdjustedParameterCollection SetAscanCompressionFactor(int compressionFactor)
        {
            this._compressionFactor = Math.Clamp(compressionFactor, 1, MaximumCompressionFactor);
            IAdjustedParameterCollection feedback = new IAdjustedParameterCollection();
            return this._compressionFactor == compressionFactor ? feedback : feedback.Add("AscanCompressionFactor", this._compressionFactor);
        }

        public AscanSynchroMode GetAscanSynchroMode() => this._synchroMode;

        /// <summary>
        /// Gate starts are measured from the synchro, so every gate of every beam reports its Start.
        /// </summary>
        public IAdjustedParameterCollection SetAscanSynchroMode(AscanSynchroMode synchroMode)
        {
            this._synchroMode = synchroMode;
            IAdjustedParameterCollection feedback = new IAdjustedParameterCollection();
            for (uint k = 0; k < this._beams.Length; ++k)
            {
                IAdjustedParameterCollection beamFeedback = new IAdjustedParameterCollection(IAdjustedParameterCollection.BeamType, k);
                IGate[] gates = this._beams[k].Gates;
                for (uint j = 0; j < gates.Length; ++j)
                {
                    beamFeedback.Add(new IAdjustedParameterCollection(IAdjustedParameterCollection.GateType, j).Add("Start", gates[j].Start));
                }
                feedback.Add(beamFeedback);
            }
            return feedback;
        }

        public SamplingDecimationFactor GetSamplingDecimationFactor() => this._decimationFactor;

        /// <summary>
        /// Changes the sampling resolution, and every TCG's positions snap to the new sampling.
        /// </summary>
        public IAdjustedParameterCollection SetSamplingDecimationFactor(SamplingDecimationFactor decimationFactor)
        {
            this._decimationFactor = decimationFactor;
            double resolution = GetAscanSamplingResolution();
            IAdjustedParameterCollection feedback = new IAdjustedParameterCollection().Add("AscanSamplingResolution", resolution);
            for (uint k = 0; k < this._beams.Length; ++k)
            {
                ITcg tcg = this._beams[k].GetTcg();
                foreach (ITcgPoint point in tcg.Points)
                {
                    point.SetPosition(Math.Round(point.GetPosition() / resolution) * resolution);
                }
                feedback.Add(new IAdjustedParameterCollection(IAdjustedParameterCollection.BeamType, k).Add("Tcg", tcg));
            }
            return feedback;
        }

        public double GetAscanSamplingResolution() => SamplingPeriod * (int)this._decimationFactor;

        public CscanInterpolationFactor GetCscanInterpolationFactor() => CscanInterpolationFactor.One;

        public void Dispose()
        {
        }
    }

    public class IFilterSettings : IDisposable
    {
        public IDigitalBandPassFilter GetDigitalBandPassFilter() => new IDigitalBandPassFilter();

        public double GetSmoothingFilter() => 0.0;

        public bool IsSmoothingFilterEnabled() => false;

        public void Dispose()
        {
        }
    }

    public class IDigitalBandPassFilter : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class IPulsingSettings : IDisposable
    {
        public enum AveragingFactor { One = 1, Two = 2, Four = 4 }

        /// <summary>
        /// Pulse width in nanoseconds.
        /// </summary>
        public double GetPulseWidth() => 100.0;

        public AveragingFactor GetAscanAveragingFactor() => AveragingFactor.One;

        public void Dispose()
        {
        }
    }
}
