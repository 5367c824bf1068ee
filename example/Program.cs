/*
 * Walks the instrument at the given address through discovery, firmware deployment, beam-set time
 * settings, a gate, a TCG curve and a one-second acquisition, printing values before and after
 * each change so that the instrument's adjustments show. Control runs straight down Main. The raw
 * IDevice captured by the discovery callback is the only link from discovery to the Acquisition,
 * while the DeviceManager holds the found devices until it is disposed at the end. The exit code
 * is 1 when nothing is found and 0 once every step has run.
 */
using System;
using System.Threading;
using OlympusNDT.Instrumentation.NET;
using OlympusNDT.Instrumentation.Wpf;

namespace Instrumentation.Wpf.Example
{
    /// <summary>
    /// Does a desktop program's part: runs the library's six jobs against the instrument at the
    /// address given (127.0.0.1 by default) and prints what each step gave back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.1";

            // 1. Discovery raises its events on the caller's context, as a dispatcher would.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            DeviceManager manager = new DeviceManager();
            IDevice instrument = null;
            // The callback records the raw SDK device, which is needed later to build the
            // Acquisition, and wraps it as the Device the manager lists; if no device is
            // discovered, instrument stays null.
            manager.SetDeviceInstanciator((device) =>
            {
                instrument = device;
                return new Device(device);
            });
            manager.StartDiscovery(address);
            // Waits at most five seconds; the result of SpinUntil is ignored because the count
            // check that follows decides either way.
            SpinWait.SpinUntil(() => manager.Devices.Count > 0, TimeSpan.FromSeconds(5));
            if (manager.Devices.Count == 0)
            {
                Console.WriteLine($"No instrument found at {address}.");
                manager.Dispose();
                return 1;
            }
            Device found = manager.Devices[0];
            Console.WriteLine($"Found {found.AddressIPv4}: model {found.Model}, platform {found.Platform}, serial {found.SerialNumber}");

            // 2. Firmware for the instrument's platform.
            found.DeployPackage();
            Console.WriteLine("Firmware package deployed.");

            // 3. A beam set's settings, and what the instrument adjusted.
            BeamSet beamSet = new BeamSet(new IBeamSet("Example", 2, 2));
            found.BeamSets.Add(beamSet);
            beamSet.PropertyChanged += (s, e) => Console.WriteLine($"  beam set: {e.PropertyName} changed");
            // Each loop copies its counter into a local before a lambda captures it; a C# for
            // variable is one variable shared by all iterations, so capturing k or j directly
            // would make every handler print the final count.
            for (int k = 0; k < beamSet._Beams.Count; ++k)
            {
                int beamIndex = k;
                beamSet._Beams[k].PropertyChanged += (s, e) => Console.WriteLine($"  beam {beamIndex}: {e.PropertyName} changed");
                for (int j = 0; j < beamSet._Beams[k]._Gates.Count; ++j)
                {
                    int gateIndex = j;
                    beamSet._Beams[k]._Gates[j].PropertyChanged += (s, e) => Console.WriteLine($"  beam {beamIndex} gate {gateIndex}: {e.PropertyName} changed");
                }
            }
            Action printSettings = () => Console.WriteLine(
                $"Beam set {beamSet.Name}: decimation {beamSet.SamplingDecimationFactor}, resolution {beamSet.AscanSamplingResolution}, " +
                $"compression {beamSet.AscanCompressionFactor}, synchro {beamSet.AscanSynchroMode}");
            printSettings();
            beamSet.SamplingDecimationFactor = ITimeSettings.SamplingDecimationFactor.Four;
            // In the simulated SDK a compression factor is clamped to 1..16, so 0 is stored as 1
            // and reported back as adjusted; the synchro change that follows makes every gate of
            // every beam report its Start.
            beamSet.AscanCompressionFactor = 0;
            beamSet.AscanSynchroMode = ITimeSettings.AscanSynchroMode.Interface;
            printSettings();

            // 4. Beams and gates.
            Beam beam = beamSet._Beams[0];
            beam._Gates[0].Enabled = true;
            Console.WriteLine($"Beam 0 gate 0 enabled: {beam._Gates[0].Enabled}");

            // 5. A TCG curve; the instrument clamps the gains to its type's maximum.
            Tcg tcg = beam.Tcg;
            tcg.Enabled = true;
            // With the simulated TCG's limits of 40 dB for Analog and 24 dB for Digital, the 55 dB
            // point is held at 40; once the type becomes Digital, the 30 and 40 dB points both
            // drop to 24.
            tcg._TcgPoints.Add(new TcgPoint { Position = 0, Gain = 6 });
            tcg._TcgPoints.Add(new TcgPoint { Position = 2000, Gain = 30 });
            tcg._TcgPoints.Add(new TcgPoint { Position = 4000, Gain = 55 });
            foreach (TcgPoint point in tcg._TcgPoints)
            {
                Console.WriteLine($"TCG {tcg.Type} point: position {point.Position}, gain {point.Gain}");
            }
            tcg.Type = ITcg.Type.Digital;
            foreach (TcgPoint point in tcg._TcgPoints)
            {
                Console.WriteLine($"TCG {tcg.Type} point: position {point.Position}, gain {point.Gain}");
            }

            // 6. Acquisition and its cycle data.
            Acquisition acquisition = new Acquisition(instrument);
            Console.WriteLine($"SetRate(0) accepted: {acquisition.SetRate(0)}");
            acquisition.SetRate(5000);
            int cycles = 0;
            // Both handlers are attached before Play, so a rate lowered when the acquisition
            // starts is printed; the simulated SDK caps 5000 at 1000.
            acquisition.AcquisitionRateChanged += (s, rate) => Console.WriteLine($"Acquisition rate changed to {rate}");
            // Interlocked keeps the count exact even if cycles are raised on a thread other than
            // the one that reads the total after Stop.
            acquisition.CycleDataReceived += (s, result) => Interlocked.Increment(ref cycles);
            Console.WriteLine($"Acquisition {acquisition.AcquisitionState} at rate {acquisition.GetRate()}");
            acquisition.Play();
            Thread.Sleep(1000);
            acquisition.Stop();
            Console.WriteLine($"Acquisition {acquisition.AcquisitionState} at rate {acquisition.GetRate()}, {cycles} cycles received");

            // 7. Release the acquisition, then the devices.
            acquisition.Dispose();
            manager.Dispose();
            return 0;
        }
    }
}
