// Stand-in of the instrument SDK: a simulated acquisition whose cycles fall due at its rate,
// timed in memory.
using System;
using System.Diagnostics;
using System.Threading;

namespace OlympusNDT.Instrumentation.NET
{
    public class IAcquisition : IDisposable
    {
        public enum State { STOPPED, STARTED }

        public class WaitForDataResult : IDisposable
        {
            public enum Status { DATA_AVAILABLE, TIMEOUT }

            public Status status;

            internal WaitForDataResult(Status status)
            {
                this.status = status;
            }

            public void Dispose()
            {
            }
        }

        private const double DefaultRate = 60.0;
        private const double MaximumRate = 1000.0;
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromMilliseconds(250);

        private readonly IDevice _device;
        private double _rate = DefaultRate;
        private State _state = State.STOPPED;
        private readonly Stopwatch _clock = new Stopwatch();
        private long _cycles;

        private IAcquisition(IDevice device)
        {
            this._device = device;
        }

        public static IAcquisition Create(IDevice device) => new IAcquisition(device);

        public double GetRate() => this._rate;

        /// <summary>
        /// A rate of zero or less is refused and leaves the rate as it was.
        /// </summary>
        public bool SetRate(double rate)
        {
            if (rate <= 0)
            {
                return false;
            }
            this._rate = rate;
            return true;
        }

        /// <summary>
        /// Needs a running firmware package; lowers a rate above the instrument's maximum.
        /// </summary>
        public void ApplyConfiguration()
        {
            if (this._device.RunningPackage == null)
            {
                throw new InvalidOperationException("No firmware package runs on the instrument.");
            }
            this._rate = Math.Min(this._rate, MaximumRate);
        }

        public void Start()
        {
            this._cycles = 0;
            this._clock.Restart();
            this._state = State.STARTED;
        }

        public void Stop()
        {
            this._state = State.STOPPED;
        }

        public State GetState() => this._state;

        /// <summary>
        /// Answers the next cycle when it falls due within the timeout, else TIMEOUT once the
        /// timeout has passed; a stopped acquisition answers TIMEOUT at once.
        /// </summary>
        public WaitForDataResult WaitForData()
        {
            if (this._state == State.STOPPED)
            {
                return new WaitForDataResult(WaitForDataResult.Status.TIMEOUT);
            }
            TimeSpan due = TimeSpan.FromSeconds((this._cycles + 1) / this._rate) - this._clock.Elapsed;
            if (due > WaitTimeout)
            {
                Thread.Sleep(WaitTimeout);
                return new WaitForDataResult(WaitForDataResult.Status.TIMEOUT);
            }
            if (due > TimeSpan.Zero)
            {
                Thread.Sleep(due);
            }
            this._cycles++;
            return new WaitForDataResult(WaitForDataResult.Status.DATA_AVAILABLE);
        }

        public void Dispose()
        {
        }
    }
}
