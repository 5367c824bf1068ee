using System;
using System.Threading;
using OlympusNDT.Instrumentation.NET;

namespace OlympusNDT.Instrumentation.Wpf {
    
    /// <summary>
    /// Wraps an IAcquisition. Play starts a background thread that delivers cycle data until the
    /// acquisition reports STOPPED.
    /// </summary>
    public class Acquisition : IDisposable
    {
        private object _acquisitionLock = new object();
        private IAcquisition _acquisition;
        private Thread _acquisitionProcess;

        public event EventHandler<IAcquisition.WaitForDataResult> CycleDataReceived;
        public event EventHandler<Double> AcquisitionRateChanged;

        public Acquisition(IDevice device) {
            this._acquisition = IAcquisition.Create(device);
        }

        public void Play() {
            // Stop joins any earlier delivery thread first, so at most one loop runs at a time.
            Stop();

            this._acquisitionProcess = new Thread(Raise);

            // The acquisition should not prevent program termination
            this._acquisitionProcess.IsBackground = true;

            lock (_acquisitionLock)
            {
                // The rate is read before and after ApplyConfiguration, and the event fires only
                // when the configuration changed it.
                Double rate = this._acquisition.GetRate();
                this._acquisition.ApplyConfiguration();
                Double newRate = this._acquisition.GetRate();

                if (!Object.Equals(rate, newRate))
                {
                    AcquisitionRateChanged?.Invoke(this, newRate);
                }

                // Both starts happen under the lock, so the loop cannot make its first state check
                // until the acquisition has been started.
                this._acquisitionProcess.Start();
                this._acquisition.Start();
            }
        }

        public void Stop()
        {
            lock (_acquisitionLock)
            {
                this._acquisition.Stop();

            }

            // The join happens outside the lock because the loop takes the lock on every cycle;
            // joining while holding it would never return. A thread left unstarted by a failed
            // Play has nothing to join, and a handler that stops runs on the thread itself.
            if (this._acquisitionProcess?.IsAlive == true && this._acquisitionProcess != Thread.CurrentThread)
            {
                this._acquisitionProcess.Join();
            }

            this._acquisitionProcess = null;   
        }   

        public String AcquisitionState 
        {
            get
            {
                lock (_acquisitionLock)
                {
                    return this._acquisition.GetState().ToString();
                }
            }

        }

        public double GetRate()
        {
            lock (_acquisitionLock)
            {
                return this._acquisition.GetRate();
            }
        }

        public bool SetRate(double rate)
        {
            lock (_acquisitionLock)
            {
                return this._acquisition.SetRate(rate);
            }
        }

        /// <summary>
        /// WaitForData runs under the lock, so Stop waits for the current wait to return. TIMEOUT
        /// results are not delivered but are still disposed.
        /// </summary>
        private void Raise() {
            while (true) {

                IAcquisition.WaitForDataResult result = null;

                lock (_acquisitionLock)
                {
                    if (_acquisition.GetState() == IAcquisition.State.STOPPED)
                    {
                        break;
                    }
                    result = _acquisition.WaitForData();
                }

                try
                {
                    if (result.status != IAcquisition.WaitForDataResult.Status.TIMEOUT)
                    {
                        // Handlers run on this thread, not the caller's thread, so the result is
                        // disposed only after they return and Stop's join waits for them.
                        CycleDataReceived?.Invoke(this, result);
                    }
                }
                finally
                {
                    result?.Dispose();
                }

            }
        }

        public void Dispose()
        {
            // The delivery loop ends before the acquisition it calls is released.
            Stop();
            this._acquisition.Dispose();
        }
    }

}
