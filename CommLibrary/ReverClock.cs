/*
 * Counts down with a one-second System.Timers.Timer. Its events are raised on the timer's
 * thread-pool thread, not the caller's thread.
 */
using System;
using System.Timers;

namespace CommLibrary
{
    /// <summary>
    /// Counts down once a second from the given seconds: countDownEvent with the seconds left,
    /// then clockOverEvent at 0.
    /// </summary>
    public class ReverClock
    {
        public delegate void CountDown(int cDown, EventArgs e);
        public delegate void ClockOver(EventArgs e);
        public event CountDown countDownEvent;
        public event ClockOver clockOverEvent;

        readonly int seconds;
        int left;
        readonly Timer timer = new Timer(1000);

        public ReverClock(int seconds)
        {
            this.seconds = seconds;
            timer.Elapsed += tick;
        }

        public void startClock()
        {
            // Resetting here makes each start run the full count again.
            left = seconds;
            timer.Start();
        }

        public void StopClock()
        {
            timer.Stop();
        }

        void tick(object sender, ElapsedEventArgs e)
        {
            // Decrements before the test. With 3 seconds, the ticks report 2 and 1, and the third
            // tick ends the count, so the starting value is never reported. With 0 or less, the
            // first tick ends the count.
            if (--left > 0)
            {
                countDownEvent?.Invoke(left, EventArgs.Empty);
                return;
            }
            timer.Stop();
            clockOverEvent?.Invoke(EventArgs.Empty);
        }
    }
}
