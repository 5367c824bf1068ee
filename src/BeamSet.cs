/*
 * Presents a device beam set as bindable properties grouped by category. The constructor takes the
 * amplitude, filter, time and pulsing settings handles, which this class owns until Dispose. It
 * lends the amplitude and time handles to an AdjustableBeamSet, which the base class drives.
 * Writable settings go through SetPropertyAdjustments, so device feedback can update or mark stale
 * other properties and can reach the beam wrappers through child type 1. Read-only settings prefer
 * a nullable field and otherwise query the live handle on each read.
 */
using System;
using System.ComponentModel;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf {


    /// <summary>
    /// The adjusted object is a new AdjustableBeamSet rather than the device beam set, which is
    /// kept separately in _beamSet for Equals and Name.
    /// </summary>
    public class BeamSet : AdjustableBase<AdjustableBeamSet>, IDisposable
    {
        public delegate Beam BeamInstanciator(IBeam beam);
        /// <summary>
        /// Handles taken in the constructor and released in Dispose; AdjustableBeamSet borrows the
        /// amplitude and time handles.
        /// </summary>
        private IAmplitudeSettings                          _disposableAmplitudeSettings;
        private IFilterSettings                             _disposableFilterSettings;
        private IPulsingSettings                            _disposablePulsingSettings;
        private ITimeSettings                               _disposableTimeSettings;
        protected IBeamSet                                  _beamSet;


        private String                                                  _beamsetName;
        private IAmplitudeSettings.AscanDataSize                        _beamsetAscanDataSize;
        private IAmplitudeSettings.RectificationType                    _beamsetAscanRectification;
        /// <summary>
        /// Nullable fields like this one act as overrides; while one is null, its getter falls
        /// through to the device query.
        /// </summary>
        private IAmplitudeSettings.ScalingType?                          _beamsetScalingType;
        private int                                                     _beamsetAscanCompressionFactor;
        private ITimeSettings.AscanSynchroMode                         _beamsetAscanSynchroMode;
        private ITimeSettings.SamplingDecimationFactor                 _beamsetSamplingDecimationFactor;
        private ITimeSettings.CscanInterpolationFactor?                 _beamsetCscanInterpolationFactor;
        private Double                                                  _beamsetAscanSamplingResolution;
        /// <summary>
        /// Null until DigitalBandPassFilter is first read.
        /// </summary>
        private IDigitalBandPassFilter _disposableDigitalBandPassFilter;
        private Double?                                                  _beamsetSmoothingFilter;
        private Boolean?                                                 _beamsetSmoothingFilterEnabled;
        private Double?                                                 _beamsetPulseWidth;
        private IPulsingSettings.AveragingFactor?                      _beamsetAscanAveragingFactor;


        public virtual bool Equals(IBeamSet beamSet)
        {
            return this._beamSet.Equals(beamSet);
        }

        public static Beam NewBeam(IBeam beam)
        {
            return new Beam(beam);
        }

        public BeamSet(IBeamSet beamSet) : this(beamSet, NewBeam) {
        }

        public AdjustableCollection<Beam> _Beams = new AdjustableCollection<Beam>();

        /// <summary>
        /// base(...) runs before this body, so the AdjustableBeamSet exists but holds no settings
        /// handles until the assignments below; its getters would hit null before then.
        /// </summary>
        public BeamSet(IBeamSet beamSet, BeamInstanciator childBeamInstanciator) : base(new AdjustableBeamSet())
        {
            this._beamSet = beamSet;

            // Only the container is disposed here; the three settings handles taken from it stay
            // alive in fields.
            using (IDigitizingSettings digiSet = beamSet.GetDigitizingSettings()) {
                this._disposableAmplitudeSettings = digiSet.GetAmplitudeSettings();
                this._disposableFilterSettings = digiSet.GetFilterSettings();
                this._disposableTimeSettings = digiSet.GetTimeSettings();
            }

            this._disposablePulsingSettings = beamSet.GetPulsingSettings();

            this._adjustableObject.AmplitudeSettings = this._disposableAmplitudeSettings;
            this._adjustableObject.TimeSettings = this._disposableTimeSettings;

            // Beam wrappers are added in device order, so feedback whose object key is k reaches
            // the beam at index k.
            for (UInt32 k = 0, g = beamSet.GetBeamCount(); k < g; ++k) {
                _Beams.Add(childBeamInstanciator(beamSet.GetBeam(k)));
            }
            RegisterAdjustableChild(1, this._Beams);
        }



        public virtual String Name
        {
            get
            {
                // Uses _beamsetName when it is set; otherwise it asks the device for the name on
                // every read.
                return this._beamsetName ?? this._beamSet.GetName();
            }
        }


        [Category("Amplitude Settings")]
        public virtual IAmplitudeSettings.AscanDataSize AscanDataSize 
        {
            // The setter sends the value to the device and applies the returned feedback, which
            // can rewrite other writable Double properties or mark others for re-read.
            get => AdjustedProperty(ref this._beamsetAscanDataSize, _adjustableObject.GetAscanDataSize);
            set => SetPropertyAdjustments(ref this._beamsetAscanDataSize, value, _adjustableObject.SetAscanDataSize);
        }

        [Category("Amplitude Settings")]
        public virtual IAmplitudeSettings.RectificationType AscanRectification 
        {
            get => AdjustedProperty(ref this._beamsetAscanRectification, _adjustableObject.GetAscanRectification);
            set => SetPropertyAdjustments(ref this._beamsetAscanRectification, value, _adjustableObject.SetAscanRectification);
        }

        [Category("Amplitude Settings")]
        public virtual IAmplitudeSettings.ScalingType ScalingType
        {
            // Has no setter and no cache, so every read goes to the amplitude settings unless the
            // override field is set.
            get => _beamsetScalingType ?? _disposableAmplitudeSettings.GetScalingType();
        }

        [Category("Time Settings")]
        public virtual int AscanCompressionFactor 
        {
            get => AdjustedProperty(ref this._beamsetAscanCompressionFactor, _adjustableObject.GetAscanCompressionFactor);
            set => SetPropertyAdjustments(ref this._beamsetAscanCompressionFactor, value, _adjustableObject.SetAscanCompressionFactor);
        }

        [Category("Time Settings")]
        public virtual ITimeSettings.AscanSynchroMode AscanSynchroMode 
        {
            get => AdjustedProperty(ref this._beamsetAscanSynchroMode, _adjustableObject.GetAscanSynchroMode);
            set => SetPropertyAdjustments(ref this._beamsetAscanSynchroMode, value, _adjustableObject.SetAscanSynchroMode);
        }

        [Category("Time Settings")]
        public virtual ITimeSettings.SamplingDecimationFactor SamplingDecimationFactor 
        {
            get => AdjustedProperty(ref this._beamsetSamplingDecimationFactor, _adjustableObject.GetSamplingDecimationFactor);
            set => SetPropertyAdjustments(ref this._beamsetSamplingDecimationFactor, value, _adjustableObject.SetSamplingDecimationFactor);
        }

        [Category("Time Settings")]
        public virtual ITimeSettings.CscanInterpolationFactor CscanInterpolationFactor
        {
            get => _beamsetCscanInterpolationFactor ?? _disposableTimeSettings.GetCscanInterpolationFactor();
        }

        [Category("Time Settings")]
        public virtual Double AscanSamplingResolution 
        {
            // Read-only, so when feedback names this property, ApplyAdjustments cannot write it
            // and marks it stale instead; the next get re-reads it from the time settings.
            get => AdjustedProperty(ref this._beamsetAscanSamplingResolution, _adjustableObject.GetAscanSamplingResolution);
        }

        [Category("Filters")]
        public virtual IDigitalBandPassFilter DigitalBandPassFilter
        {
            // Fetched once and kept, so Dispose releases the one handle taken.
            get => _disposableDigitalBandPassFilter ??= _disposableFilterSettings.GetDigitalBandPassFilter();
        }

        [Category("Filters")]
        public virtual Double SmoothingFilter
        {
            get => _beamsetSmoothingFilter ?? _disposableFilterSettings.GetSmoothingFilter();
        }

        [Category("Filters")]
        public virtual Boolean SmoothingFilterEnabled
        {
            get => _beamsetSmoothingFilterEnabled ?? _disposableFilterSettings.IsSmoothingFilterEnabled();
        }

        [Category("Pulsing Settings")]
        public virtual Double PulseWidth
        {
            get => _beamsetPulseWidth ?? _disposablePulsingSettings.GetPulseWidth();
        }

        [Category("Pulsing Settings")]
        public virtual IPulsingSettings.AveragingFactor AscanAveragingFactor
        {
            get => _beamsetAscanAveragingFactor ?? _disposablePulsingSettings.GetAscanAveragingFactor();
        }

        /// <summary>
        /// The filter is released before the filter settings it came from and is reset to null.
        /// base.Dispose adds nothing here, since AdjustableBeamSet is not IDisposable.
        /// </summary>
        public override void Dispose()
        {
            this._disposableDigitalBandPassFilter?.Dispose();
            this._disposableDigitalBandPassFilter = null;
            this._disposableAmplitudeSettings.Dispose();
            this._disposableFilterSettings.Dispose();
            this._disposablePulsingSettings.Dispose();
            this._disposableTimeSettings.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// Forwards each adjustable get and set pair to the amplitude or time settings handle so the
    /// base class can call them as delegates. Each setter returns the device's feedback collection,
    /// which SetPropertyAdjustments disposes after applying it.
    /// </summary>
    public sealed class AdjustableBeamSet {

        // Reference are only convenience objects.
        // IAmplitude/TimeSettings handles are handled and destroyed by its BeamSet owner.
        internal AdjustableBeamSet()
        {
            this.AmplitudeSettings = null;
            this.TimeSettings = null;
        }

        internal IAmplitudeSettings AmplitudeSettings { get; set; }
        internal ITimeSettings TimeSettings { get; set; }

        /// <summary>
        /// Throws NullReferenceException if called before BeamSet assigns AmplitudeSettings; the
        /// time methods depend on TimeSettings in the same way.
        /// </summary>
        internal IAmplitudeSettings.AscanDataSize GetAscanDataSize()
        {
            return this.AmplitudeSettings.GetAscanDataSize();
        }

        internal IAdjustedParameterCollection SetAscanDataSize(IAmplitudeSettings.AscanDataSize ascanDataSize)
        {
            return this.AmplitudeSettings.SetAscanDataSize(ascanDataSize);

        }

        internal IAmplitudeSettings.RectificationType GetAscanRectification()
        {
            return this.AmplitudeSettings.GetAscanRectification();
        }

        internal IAdjustedParameterCollection SetAscanRectification(IAmplitudeSettings.RectificationType rectification)
        {
            return this.AmplitudeSettings.SetAscanRectification(rectification);

        }

        internal int GetAscanCompressionFactor()
        {
            return this.TimeSettings.GetAscanCompressionFactor();
        }

        internal IAdjustedParameterCollection SetAscanCompressionFactor(int compressionFactor)
        {
            return this.TimeSettings.SetAscanCompressionFactor(compressionFactor);
        }

        internal ITimeSettings.AscanSynchroMode GetAscanSynchroMode()
        {
            return this.TimeSettings.GetAscanSynchroMode();
        }


        internal IAdjustedParameterCollection SetAscanSynchroMode(ITimeSettings.AscanSynchroMode ascanSynchroMode)
        {
            return this.TimeSettings.SetAscanSynchroMode(ascanSynchroMode);
        }

        internal ITimeSettings.SamplingDecimationFactor GetSamplingDecimationFactor()
        {
            return this.TimeSettings.GetSamplingDecimationFactor();
        }

        internal IAdjustedParameterCollection SetSamplingDecimationFactor(ITimeSettings.SamplingDecimationFactor samplingDecimationFactor)
        {
            return this.TimeSettings.SetSamplingDecimationFactor(samplingDecimationFactor);

        }

        internal double GetAscanSamplingResolution()
        {
            return this.TimeSettings.GetAscanSamplingResolution();
        }

    }
    
}
