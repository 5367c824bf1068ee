// Stand-in of the instrument SDK: one simulated instrument in memory, with the firmware packages
// downloaded to it and the one it runs.
using System;
using System.Collections.Generic;
using System.Net;

namespace OlympusNDT.Instrumentation.NET
{
    public class IDevice : IDisposable
    {
        private readonly string _ipAddress;
        private readonly HashSet<string> _packages = new HashSet<string>();

        internal IDevice(string ipAddress)
        {
            this._ipAddress = ipAddress;
        }

        /// <summary>
        /// Name of the package the instrument runs, null until one is started.
        /// </summary>
        internal string RunningPackage { get; private set; }

        public IDeviceInfo GetInfo() => new IDeviceInfo(this._ipAddress);

        public bool HasPackage(IFirmwarePackage package) => this._packages.Contains(package.GetName());

        public void Download(IFirmwarePackage package)
        {
            this._packages.Add(package.GetName());
        }

        public void Start(IFirmwarePackage package)
        {
            if (!HasPackage(package))
            {
                throw new InvalidOperationException("Package " + package.GetName() + " is not on the instrument.");
            }
            this.RunningPackage = package.GetName();
        }

        /// <summary>
        /// Releases the handle only; the instrument keeps its state.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class IDeviceInfo : IDisposable
    {
        public enum Model { Simulator }
        public enum Platform { Simulated, Other }

        private readonly string _ipAddress;

        internal IDeviceInfo(string ipAddress)
        {
            this._ipAddress = ipAddress;
        }

        public string GetAddressIPv4() => this._ipAddress;

        public Model GetModel() => Model.Simulator;

        public Platform GetPlatform() => Platform.Simulated;

        /// <summary>
        /// Derived from the address, so each address has its own serial number.
        /// </summary>
        public string GetSerialNumber() => "SIM-" + Convert.ToHexString(IPAddress.Parse(this._ipAddress).GetAddressBytes());

        public void Dispose()
        {
        }
    }
}
