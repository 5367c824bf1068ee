// Stand-in of the instrument SDK: discovery finds one simulated instrument at a well-formed IPv4
// address, in memory; no network is reached.
using System;
using System.Net;
using System.Net.Sockets;

namespace OlympusNDT.Instrumentation.NET
{
    public class IDeviceDiscovery : IDisposable
    {
        private readonly string _ipAddress;
        private volatile bool _interrupted;
        private bool _answered;

        private IDeviceDiscovery(string ipAddress)
        {
            this._ipAddress = ipAddress;
        }

        public static IDeviceDiscovery Create(string ipAddress) => new IDeviceDiscovery(ipAddress);

        /// <summary>
        /// Only the first answer finds the instrument; every later one, and any after Interrupt,
        /// ends the caller's search.
        /// </summary>
        public DiscoverResult Discover()
        {
            if (this._interrupted)
            {
                return new DiscoverResult(DiscoverResult.Status.Interrupted, null);
            }
            bool wellFormed = IPAddress.TryParse(this._ipAddress, out IPAddress address)
                && address.AddressFamily == AddressFamily.InterNetwork
                && address.ToString() == this._ipAddress;
            if (this._answered || !wellFormed)
            {
                return new DiscoverResult(DiscoverResult.Status.Finished, null);
            }
            this._answered = true;
            return new DiscoverResult(DiscoverResult.Status.DiscoveredDevice, new IDevice(this._ipAddress));
        }

        public void Interrupt()
        {
            this._interrupted = true;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Disposing the result leaves its device alone: whoever took the device keeps it.
    /// </summary>
    public class DiscoverResult : IDisposable
    {
        public enum Status { DiscoveredDevice, Finished, Interrupted }

        public Status status;
        public IDevice device;

        internal DiscoverResult(Status status, IDevice device)
        {
            this.status = status;
            this.device = device;
        }

        public void Dispose()
        {
        }
    }
}
