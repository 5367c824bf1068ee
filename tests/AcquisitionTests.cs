/*
 * xUnit checks of Acquisition against the simulated instrument. Each test first obtains a Device
 * and its raw IDevice from DeviceTests.Discover, deploys firmware where the test needs it, and
 * then drives Play, Stop, SetRate and Dispose, asserting on delivered cycles, rates and
 * exceptions.
 */
using System;
using System.Threading;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

namespace Instrumentation.Wpf.Tests
{
    public class AcquisitionTests
    {
        /// <summary>
        /// A handler takes a while, so Stop and Dispose come while one is under way; neither
        /// returns before it ends, and no cycle is delivered after them.
        /// </summary>
        [Fact]
        public void PlayDeliversCycleDataUntilStopOrDispose()
        {
            DeviceTests.Discover(out IDevice instrument).DeployPackage();
            Acquisition acquisition = new Acquisition(instrument);
            int cycles = 0;
            // The 20 ms sleep keeps each handler busy long enough for Stop or Dispose to arrive
            // while one is running.
            acquisition.CycleDataReceived += (s, result) => { Thread.Sleep(20); Interlocked.Increment(ref cycles); };
            Action playUntilACycleIsDelivered = () =>
            {
                // The baseline is read before Play, so only cycles from this run satisfy the wait.
                int before = Volatile.Read(ref cycles);
                acquisition.Play();
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref cycles) > before, TimeSpan.FromSeconds(2)));
            };
            Action assertNoMoreCycles = () =>
            {
                int delivered = Volatile.Read(ref cycles);
                // 200 ms spans about ten handler durations, long enough for a stray cycle to show
                // up in the count.
                Thread.Sleep(200);
                Assert.Equal(delivered, Volatile.Read(ref cycles));
            };

            playUntilACycleIsDelivered();
            acquisition.Stop();
            Assert.Equal("STOPPED", acquisition.AcquisitionState);
            assertNoMoreCycles();

            playUntilACycleIsDelivered();
            acquisition.Dispose();
            assertNoMoreCycles();
        }

        [Fact]
        public void ARefusedRateIsKeptAndATooHighRateIsLoweredOnPlay()
        {
            DeviceTests.Discover(out IDevice instrument).DeployPackage();
            using (Acquisition acquisition = new Acquisition(instrument))
            {
                double rate = acquisition.GetRate();
                Assert.False(acquisition.SetRate(0));
                Assert.Equal(rate, acquisition.GetRate());

                double reported = 0;
                acquisition.AcquisitionRateChanged += (s, newRate) => reported = newRate;
                // Any positive rate is accepted here; in the simulated SDK the lowering happens
                // only when Play applies the configuration.
                Assert.True(acquisition.SetRate(1e9));
                acquisition.Play();
                acquisition.Stop();

                // The reported rate must lie between the starting rate and just under 1e9; in the
                // simulated SDK that means 1000, with a starting rate of 60.
                Assert.InRange(reported, rate, 1e9 - 1);
                Assert.Equal(acquisition.GetRate(), reported);
            }
        }

        [Fact]
        public void PlayBeforeAnyDeploymentThrowsAndPlayAfterItWorks()
        {
            Device device = DeviceTests.Discover(out IDevice instrument);
            using (Acquisition acquisition = new Acquisition(instrument))
            {
                // No firmware runs yet, so starting fails; the simulated SDK throws
                // InvalidOperationException when no package is running.
                Assert.Throws<InvalidOperationException>(acquisition.Play);

                device.DeployPackage();
                acquisition.Play();
                acquisition.Stop();
            }
        }
    }
}
