/*
 * Wraps a connected device. Its identification is read once at construction, and the firmware
 * packages that support its platform are collected so DeployPackage can download the selected one
 * when the device lacks it and then start it. Dispose releases the beam sets in BeamSets, every
 * kept package and the device.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf {


    public class Device : AdjustableBase<Object>, IDisposable 
    {
        public ObservableCollection<BeamSet> BeamSets { get; protected set; }
        [Category("Identification")]
        public String AddressIPv4 { get; protected set; }
        [Category("Identification")]
        public IDeviceInfo.Model Model { get; protected set; }
        [Category("Identification")]
        public IDeviceInfo.Platform Platform { get; protected set; }
        [Category("Identification")]
        public String SerialNumber { get; protected set; }

        protected IDevice _device;
        /// <summary>
        /// Name of the selected package. It stays empty when no package matched, and
        /// DeployPackage's lookup then throws KeyNotFoundException unless a kept package has an
        /// empty name.
        /// </summary>
        protected String _firmwarePackage = "";
        protected Dictionary<String, IFirmwarePackage> _firmwarePackages = new Dictionary<String, IFirmwarePackage>();

        /// <summary>
        /// base(null) gives the base class nothing to adjust or dispose.
        /// </summary>
        public Device(IDevice device) : base (null) {
            this._device = device;
            BeamSets = new ObservableCollection<BeamSet>();
            using (IDeviceInfo deviceInfo = device.GetInfo()) {
                this.AddressIPv4 = deviceInfo.GetAddressIPv4();
                this.Model = deviceInfo.GetModel();
                this.Platform = deviceInfo.GetPlatform();
                this.SerialNumber = deviceInfo.GetSerialNumber();
            }
            SetupFirmwarePackages();
        }

        /// <summary>
        /// Keeps every package that supports the device platform, keyed by name. A duplicate name
        /// replaces the earlier entry, which is disposed, and the last match scanned becomes the
        /// selection.
        /// Unsupported packages, and those whose query throws, are disposed.
        /// </summary>
        private void SetupFirmwarePackages() {
            IDeviceInfo.Platform platform;
            using (IDeviceInfo deviceInfo = _device.GetInfo()) {
                platform = deviceInfo.GetPlatform();
            }

            // The collection handle is disposed after the scan; packages kept in the dictionary
            // outlive it and are released in Dispose.
            using (IFirmwarePackageCollection firmwarePackageCollection = IFirmwarePackageScanner.GetFirmwarePackageCollection()) {
                for (UInt32 k = 0, g = firmwarePackageCollection.GetCount(); k < g; ++k) {
                    IFirmwarePackage firmwarePackage = null;
                    try {
                        firmwarePackage = firmwarePackageCollection.GetFirmwarePackage(k);
                        if (firmwarePackage.Support(platform)) { 
                            var name = firmwarePackage.GetName();
                            _firmwarePackages.GetValueOrDefault(name)?.Dispose();
                            _firmwarePackages[name] = firmwarePackage;
                            _firmwarePackage = name;
                        } else {
                            firmwarePackage.Dispose();
                        }
                    }
                    catch (Exception)
                    {
                        firmwarePackage?.Dispose();
                    }
                }
            }
        }

        public void DeployPackage() {
            IFirmwarePackage firmwarePackage = _firmwarePackages[_firmwarePackage];
            // Downloads only when the device does not already have the package, then starts it in
            // either case.
            if( !_device.HasPackage(firmwarePackage) )
                _device.Download(firmwarePackage);
            _device?.Start(firmwarePackage);
        }

        public override void Dispose() {
            // Beam sets are released before the device they came from is disposed.
            foreach (BeamSet beamSet in BeamSets) {
                beamSet.Dispose();
            }
            foreach (IFirmwarePackage firmwarePackage in _firmwarePackages.Values) {
                firmwarePackage.Dispose();
            }

            this._device.Dispose();
            this._device = null;
        }
    }

}
