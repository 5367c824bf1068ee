/*
 * Checks Device.DeployPackage against an instrument discovered on the loopback address. With the
 * default packages, it must install the single package that supports the device's platform, and
 * acquisition must then start and stop. With the package variable pointed at an empty folder, it
 * must throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

// FIRMWARE_PACKAGES is process-wide, so no test runs beside the one that sets it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Instrumentation.Wpf.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Also returns the raw discovered device through the out parameter, so tests can query the
        /// instrument beside the Device wrapper.
        /// </summary>
        internal static Device Discover(out IDevice instrument)
        {
            using (DiscoverResult result = IDeviceDiscovery.Create("127.0.0.1").Discover())
            {
                instrument = result.device;
                return new Device(result.device);
            }
        }

        [Fact]
        public void DeployPackagePutsThePlatformsPackageOnTheInstrumentAndStartsIt()
        {
            Device device = Discover(out IDevice instrument);
            using (IFirmwarePackageCollection packages = IFirmwarePackageScanner.GetFirmwarePackageCollection())
            {
                // Single throws when no package or more than one package supports the platform, so
                // this test also needs exactly one match.
                IFirmwarePackage package = Enumerable.Range(0, (int)packages.GetCount())
                    .Select(k => packages.GetFirmwarePackage((uint)k))
                    .Single(p => p.Support(device.Platform));
                // Checked first so that the later True shows the deploy installed the package
                // rather than finding it already there.
                Assert.False(instrument.HasPackage(package));

                device.DeployPackage();

                Assert.True(instrument.HasPackage(package));
            }
            using (Acquisition acquisition = new Acquisition(instrument))
            {
                // Play followed by Stop confirms that the instrument runs with the deployed
                // package.
                acquisition.Play();
                acquisition.Stop();
            }
        }

        [Fact]
        public void DeployPackageWithNoPackageForThePlatformThrows()
        {
            // A new, empty folder leaves package lookup with nothing to match the platform.
            string folder = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("FIRMWARE_PACKAGES", folder);
            try
            {
                Device device = Discover(out _);
                Assert.Throws<KeyNotFoundException>(device.DeployPackage);
            }
            finally
            {
                // Cleared before the delete so later tests use the default location;
                // Directory.Delete without recursion needs the folder to stay empty.
                Environment.SetEnvironmentVariable("FIRMWARE_PACKAGES", null);
                Directory.Delete(folder);
            }
        }
    }
}
