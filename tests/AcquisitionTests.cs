using System;
using System.Threading;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;
using Xunit;

namespace Instrumentation.Wpf.Tests
{
    public class AcquisitionTests
    {
        [Fact]
        public void PlayDeliversCycleDataUntilStop()
        {
            DeviceTests.Discover(out IDevice instrument).DeployPackage();
            using (Acquisition acquisition = new Acquisition(instrument))
            {
                int cycles = 0;
                acquisition.CycleDataReceived += (s, result) => Interlocked.Increment(ref cycles);

                acquisition.Play();
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref cycles) > 0, TimeSpan.FromSeconds(2)));
                acquisition.Stop();

                Assert.Equal("STOPPED", acquisition.AcquisitionState);
                // A delivery already under way may still end after Stop.
                Thread.Sleep(100);
                int delivered = Volatile.Read(ref cycles);
                Thread.Sleep(300);
                Assert.Equal(delivered, Volatile.Read(ref cycles));
            }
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
                Assert.True(acquisition.SetRate(1e9));
                acquisition.Play();
                acquisition.Stop();

                Assert.InRange(reported, rate, 1e9 - 1);
                Assert.Equal(acquisition.GetRate(), reported);
            }
        }

        [Fact]
        public void PlayBeforeAnyDeploymentThrows()
        {
            DeviceTests.Discover(out IDevice instrument);
            using (Acquisition acquisition = new Acquisition(instrument))
            {
                Assert.Throws<InvalidOperationException>(acquisition.Play);
            }
        }
    }
}
