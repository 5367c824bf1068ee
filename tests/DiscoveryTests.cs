using System;
using System.Threading;
using System.Threading.Tasks;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

namespace Instrumentation.Wpf.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Waits, bounded, until the manager holds count devices. The waits hold no thread, since
        /// the handler runs on the thread pool.
        /// </summary>
        internal static async Task WaitForDevices(DeviceManager manager, int count)
        {
            for (int i = 0; i < 100 && manager.Devices.Count < count; ++i)
            {
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// A desktop program starts discovery on its dispatcher's context; a plain one stands in
        /// for it, set anew since a test goes on after an await without it.
        /// </summary>
        private static void StartDiscovery(DeviceManager manager, string ipAddress)
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            manager.StartDiscovery(ipAddress);
        }

        [Fact]
        public async Task StartDiscoveryAddsTheInstrumentAtTheAddress()
        {
            string serial;
            using (DiscoverResult result = IDeviceDiscovery.Create("127.0.0.1").Discover())
            {
                serial = result.device.GetInfo().GetSerialNumber();
            }

            using (DeviceManager manager = new DeviceManager())
            {
                StartDiscovery(manager, "127.0.0.1");
                await WaitForDevices(manager, 1);
                Device device = Assert.Single(manager.Devices);
                Assert.Equal("127.0.0.1", device.AddressIPv4);
                Assert.Equal(serial, device.SerialNumber);
            }

            using (DeviceManager manager = new DeviceManager())
            {
                StartDiscovery(manager, "");
                await Task.Delay(200);
                Assert.Empty(manager.Devices);
            }
        }

        /// <summary>
        /// A second handler on the address would add two devices for the second find.
        /// </summary>
        [Fact]
        public async Task ASecondStartOnTheSameAddressRestartsItsDiscovery()
        {
            using (DeviceManager manager = new DeviceManager())
            {
                StartDiscovery(manager, "127.0.0.1");
                await WaitForDevices(manager, 1);
                StartDiscovery(manager, "127.0.0.1");
                await WaitForDevices(manager, 2);
                Assert.Equal(2, manager.Devices.Count);
            }
        }

        /// <summary>
        /// Disposing the manager while a found device is being added waits for it, and a found
        /// device whose handler is gone, as once the manager detached it, is dropped.
        /// </summary>
        [Fact]
        public async Task DisposeWaitsForAHandlerUnderWayAndAFindWithNoHandlerIsDropped()
        {
            TaskCompletionSource adding = new TaskCompletionSource();
            DeviceManager manager = new DeviceManager();
            manager.SetDeviceInstanciator((device) =>
            {
                adding.TrySetResult();
                Thread.Sleep(100);
                return new Device(device);
            });
            StartDiscovery(manager, "127.0.0.1");
            await adding.Task.WaitAsync(TimeSpan.FromSeconds(5));
            manager.Dispose();
            Assert.Single(manager.Devices);

            using (DeviceDiscovery discovery = new DeviceDiscovery())
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                discovery.Start("127.0.0.1");
                await Task.Delay(200);
            }
        }
    }
}
