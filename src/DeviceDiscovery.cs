/*
 * Runs device discovery for one address on a background thread and raises DeviceDiscovered on the
 * thread that called Start, through a task factory bound to that thread's synchronization context.
 * Start stops any earlier run before it creates a new discovery object and thread. Stop
 * interrupts, joins and then disposes, so Run never touches a disposed discovery object. The loop
 * keeps calling Discover until a result reports any status other than a discovered device.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf
{
    public class DeviceDiscovery : IDisposable
    {
        private IDeviceDiscovery _deviceDiscovery;
        private Thread _discoveryProcess;

        public event EventHandler<DiscoverResult> DeviceDiscovered;

        public void Start(string ipAddress)
        {
            Stop();
            _deviceDiscovery = IDeviceDiscovery.Create(ipAddress);
            _discoveryProcess = new Thread(Run);
            // TaskScheduler.FromCurrentSynchronizationContext throws when the calling thread has
            // no synchronization context, so Start needs a thread that has one, such as a UI
            // thread.
            _discoveryProcess.Start(new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext()));
        }

        public void Stop()
        {
            // Interrupt comes before Join so the loop can end; without it, Join could wait on a
            // thread still inside Discover.
            _deviceDiscovery?.Interrupt();

            _discoveryProcess?.Join();

            _deviceDiscovery?.Dispose();
            _discoveryProcess = null;
            _deviceDiscovery = null;
        }

        private void Run(object parameter)
        {
            var taskFactory = parameter as TaskFactory;
            DiscoverResult.Status status = DiscoverResult.Status.DiscoveredDevice;
            // The status starts as DiscoveredDevice so that the loop body runs at least once.
            while (status == DiscoverResult.Status.DiscoveredDevice)
            {
                using (var result = _deviceDiscovery.Discover())
                {
                    if (result.status == DiscoverResult.Status.DiscoveredDevice)
                    {
                        // Waiting for the handler keeps the result undisposed until it has run; it
                        // is disposed right after, and Stop's join waits for it. A handler detached
                        // while the result was queued is not called.
                        taskFactory.StartNew(() =>
                        {
                            DeviceDiscovered?.Invoke(this, result);
                        }).Wait();
                    }
                    status = result.status;
                }
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
