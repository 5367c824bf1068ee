/*
 * Keeps one DeviceDiscovery per IP address and appends each discovered device, wrapped by a
 * replaceable factory delegate, to the observable Devices list. Dispose stops every discovery
 * before it disposes the collected devices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf
{
    public class DeviceManager : IDisposable
    {
        /// <summary>
        /// Lets a caller build a Device subtype for each found device; by default each device is
        /// wrapped in a plain Device.
        /// </summary>
        public delegate Device DeviceInstanciator(IDevice device);

        public ObservableCollection<Device> Devices = new ObservableCollection<Device>();
        protected DeviceInstanciator _deviceInstanciator = (device) =>
        {
            return new Device(device);
        };
        private Dictionary<string, DeviceDiscovery> _discoveries = new Dictionary<string, DeviceDiscovery>();

        /// <summary>
        /// Only devices discovered after this call are built by the new delegate.
        /// </summary>
        public void SetDeviceInstanciator(DeviceInstanciator deviceInstanciator)
        {
            _deviceInstanciator = deviceInstanciator;
        }

        public void StartDiscovery(string ipAddress)
        {
            // The handler is attached only when the address is first seen, so calling again for
            // the same address does not add a second handler.
            if (!_discoveries.ContainsKey(ipAddress))
            {
                _discoveries.Add(ipAddress, new DeviceDiscovery());
                _discoveries[ipAddress].DeviceDiscovered += Discovery_DeviceDiscovered;
            }
            // A repeated call restarts the search for that address, because Start stops the
            // previous run first.
            _discoveries[ipAddress].Start(ipAddress);
        }

        protected void Discovery_DeviceDiscovered(object sender, DiscoverResult result)
        {
            // Runs on the thread that started the discovery, so Devices is changed on that thread.
            Devices.Add(_deviceInstanciator.Invoke(result.device));
        }

        public void Dispose()
        {
            foreach(DeviceDiscovery deviceDisco in _discoveries.Values)
            {
                // The handler is detached before disposing so no device found later is added while
                // discoveries stop; one already being added is waited for, and disposed below.
                deviceDisco.DeviceDiscovered -= Discovery_DeviceDiscovered;
                deviceDisco.Dispose();
            }
            foreach(Device device in Devices)
            {
                device.Dispose();
            }
        }
    }
}
