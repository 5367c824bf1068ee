using System;
using System.Threading;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

namespace Instrumentation.Wpf.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Waits, bounded, until the manager holds count devices, then lets the discovery loop,
        /// which goes on past its thread's Join, end before the manager is disposed.
        /// </summary>
        internal static void WaitForDevices(DeviceManager manager, int count)
        {
            SpinWait.SpinUntil(() => manager.Devices.Count >= count, TimeSpan.FromSeconds(5));
            Thread.Sleep(200);
        }

        [Fact]
        public void StartDiscoveryAddsTheInstrumentAtTheAddress()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            string serial;
            using (DiscoverResult result = IDeviceDiscovery.Create("127.0.0.1").Discover())
            {
                serial = result.device.GetInfo().GetSerialNumber();
            }

            using (DeviceManager manager = new DeviceManager())
            {
                manager.StartDiscovery("127.0.0.1");
                WaitForDevices(manager, 1);
                Device device = Assert.Single(manager.Devices);
                Assert.Equal("127.0.0.1", device.AddressIPv4);
                Assert.Equal(serial, device.SerialNumber);
            }

            using (DeviceManager manager = new DeviceManager())
            {
                manager.StartDiscovery("");
                Thread.Sleep(200);
                Assert.Empty(manager.Devices);
            }
        }

        /// <summary>
        /// A second handler on the address would add two devices for the second find.
        /// </summary>
        [Fact]
        public void ASecondStartOnTheSameAddressRestartsItsDiscovery()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            using (DeviceManager manager = new DeviceManager())
            {
                manager.StartDiscovery("127.0.0.1");
                WaitForDevices(manager, 1);
                manager.StartDiscovery("127.0.0.1");
                WaitForDevices(manager, 2);
                Assert.Equal(2, manager.Devices.Count);
            }
        }
    }
}
