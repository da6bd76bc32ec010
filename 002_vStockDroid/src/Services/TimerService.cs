/*
 * Raises a Tick event once after an initial delay and then, unless built as one-shot, at a fixed
 * interval, using System.Timers timers. Start arms a delay timer, and that timer's handler fires
 * the first tick and creates the repeating timer. Stop only sets a flag: the next elapsed event
 * tears both timers down instead of raising Tick. Ticks arrive on thread-pool threads.
 */
using Android.Media;
using Android.OS;
using System;
using vStock.Common.Services;
using vStock.Common;
using System.Timers;

namespace vStock.Droid.Services
{
    public class TimerService : ITimerService
    {
        private Timer _initialDelayTimer;
        private Timer _timer;
        private string _nomeTimer;
        private TimerState s = new TimerState();
        /// <summary>
        /// The defaults are a 1 s delay and a 30 s period; every Start overwrites both.
        /// </summary>
        private int _millisecondDelay = 1000;
        private int _millisecondWait = 30000;
        private EventHandler<EventArgs> handler;
        private bool _oneShootTimer;
        private bool _timerStopped;

        public TimerService(string nomeTimer)
        {
            _nomeTimer = nomeTimer;
            _oneShootTimer = false;
        }

        public TimerService(string nomeTimer, bool oneShootTimer)
        {
            _nomeTimer = nomeTimer;
            _oneShootTimer = oneShootTimer;
        }

        public void Start(int millisecondDelay, int millisecondWait)
        {
            _millisecondDelay = millisecondDelay;
            _millisecondWait = millisecondWait;

            // On restart, a pending delay timer is stopped and unhooked so it cannot fire a second
            // first tick.
            if (_initialDelayTimer != null)
            {
                _initialDelayTimer.Stop();
                _initialDelayTimer.Elapsed -= _initialDelayTimer_Elapsed;
            }
            _initialDelayTimer = new Timer();
            _initialDelayTimer.Elapsed += _initialDelayTimer_Elapsed;
            _initialDelayTimer.Interval = millisecondDelay;
            _initialDelayTimer.Start();
        }

        private void _initialDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _initialDelayTimer.Stop();
            _initialDelayTimer.Elapsed -= _initialDelayTimer_Elapsed;
            _initialDelayTimer = null;
            // The first tick comes right at the end of the delay, so Start(1000, 30000) ticks at 1
            // s, 31 s, 61 s and so on.
            _timer_Elapsed(this, null);
            if (_oneShootTimer)
            {
                return;
            }
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Elapsed -= _timer_Elapsed;
            }

            _timer = new Timer();
            _timer.Elapsed += _timer_Elapsed;
            _timer.Interval = _millisecondWait;
            _timer.Start();

        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Start does not clear this flag, so after Stop a later Start on the same instance
            // raises no further Tick.
            if (_timerStopped)
            {
                if (_initialDelayTimer != null)
                {
                    _initialDelayTimer.Stop();
                    _initialDelayTimer.Elapsed -= _initialDelayTimer_Elapsed;
                    _initialDelayTimer = null;
                }
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Elapsed -= _timer_Elapsed;
                    _timer = null;
                }
                return;
            }
            OnTick(EventArgs.Empty);
        }


        public void Stop()
        {
            _timerStopped = true;
        }


        public void Dispose()
        {
            _initialDelayTimer?.Dispose();
            _initialDelayTimer = null;

            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>
        /// Only the repeating period changes. If the delay is still running, the new value is used
        /// when the repeating timer is created.
        /// </summary>
        public void Change(int millisecondWait)
        {
            _millisecondWait = millisecondWait;
            if (_timer != null)
            {
                _timer.Interval = millisecondWait;
            }
        }

        public string NomeTimer
        {
            get => _nomeTimer;
            set => _nomeTimer = value;
        }

        // =====================================
        // EVENTS
        // =====================================

        public event EventHandler<EventArgs> Tick;

        protected virtual void OnTick(EventArgs e)
        {
            // With no subscribers the tick is dropped.
            if (Tick != null)
                Tick(this, e);
        }


        private class TimerState
        {
            public int counter = 0;
            public Timer tmr;
        }
    }
}
