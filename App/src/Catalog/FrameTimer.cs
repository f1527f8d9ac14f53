/*
 * Counts simulated ticks at an adjustable rate and notifies subscribers once per step. Each
 * Advance call adds Rate to TotalTicks, works out TicksLastStep from that change, then raises
 * Tick, so handlers read this step's values. Setting Rate also refreshes Interval as 1000 divided
 * by the clamped rate. FormatElapsed turns TotalTicks into an hours:minutes:seconds string.
 */
using System;
using System.Xml.Serialization;
namespace App.Catalog {
    public class FrameTimer {
        public const int TicksPerMinute = 60;
        public const int MaxRate = 500;
        /// <summary>
        /// Multicast delegate behind the Tick event; add and remove combine or drop handlers under
        /// a lock on this instance.
        /// </summary>
        private System.EventHandler tickHandlers;
        private int rate = 1;
        private float interval = 1000f;
        private int totalTicks = 0;
        private int ticksLastStep = 1;
        private int offset = 0;
        public event System.EventHandler Tick {
            add {
                lock (this) tickHandlers = (System.EventHandler)System.Delegate.Combine(tickHandlers, value);
            }
            remove {
                lock (this) tickHandlers = (System.EventHandler)System.Delegate.Remove(tickHandlers, value);
            }
        }
        public FrameTimer() {
        }
        private void RaiseTick() {
            if (tickHandlers != null)
                tickHandlers(this, System.EventArgs.Empty);
        }
        public void Advance() {
            // ticksLastStep counts how many multiples of 1000/60 totalTicks crossed this step. At
            // rate 1 it is 1 about every 17 calls and 0 otherwise, and at rate 500 it is 30 every
            // call.
            int previous = totalTicks * 60 / 1000;
            totalTicks += rate;
            ticksLastStep = totalTicks * 60 / 1000 - previous;
            // Raised only after both counters are updated, so every handler sees this step's
            // totals; with no subscribers nothing is called.
            RaiseTick();
        }
        public int Rate {
            get {
                return rate;
            }
            set {
                // Rate is clamped to 1..500, so Interval ranges from 1000 down to 2.
                rate = System.Math.Min(System.Math.Max(value, 1), MaxRate);
                // For example, rate 4 gives an interval of 250.
                interval = 1000f / rate;
            }
        }
        public float Interval {
            get {
                return interval;
            }
        }
        public int TicksLastStep {
            get {
                return ticksLastStep;
            }
        }
        public int TotalTicks {
            get {
                return totalTicks;
            }
            set {
                // Setting this leaves TicksLastStep unchanged, and the next Advance measures
                // crossings from the new value.
                totalTicks = value;
            }
        }
        public int Offset {
            get {
                return offset;
            }
            set {
                offset = value;
            }
        }
        public string FormatElapsed() {
            // Only whole seconds count, and hours wrap at 24, e.g. 3,725,000 ticks shows 01:02:05.
            int remaining = totalTicks / 1000;
            int seconds = remaining % 60;
            remaining /= 60;
            int minutes = remaining % 60;
            remaining /= 60;
            int hours = remaining % 24;
            // Each field is zero-padded to two digits, so 5 seconds shows as 05.
            return hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
        }
    }
}
