/*
 * Keeps at most one single-shot System.Timers.Timer per TimerType in a shared dictionary, guarded
 * by a lock. Starting a type first stops and disposes any timer already held for it. StopAll stops
 * every timer that is currently stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using MobiHybrid.Shared;
using AppContext = MobiHybrid.Shared.AppContext;

namespace MobiHybrid.Droid
{
    public static class CustomTimers
    {
        static Dictionary<TimerType, Timer> _timers = new Dictionary<TimerType, Timer>();

        public static void StartTimer(int timeoutMilliseconds, TimerType type, ElapsedEventHandler action)
        {
            //stop the old one
            StopTimer(type);

            Timer t = new Timer();
            // AutoReset false makes the timer fire once. The entry stays in the dictionary after
            // firing until it is stopped or replaced.
            t.AutoReset = false;
            t.Interval = timeoutMilliseconds;
            t.Elapsed += action;
            t.Start();
            lock (_timers)
            {
                // Indexer assignment overwrites rather than throws if another thread stored this
                // type between StopTimer and here.
                _timers[type] = t;

            }
            AppContext.Logger.Info("TIMER", "Started " + type.ToString());
        }

        public static void StopTimer(TimerType type)
        {
            lock (_timers)
            {
                Timer t = null;
                if (_timers.TryGetValue(type, out t))
                {
                    AppContext.Logger.Info("TIMER", "Stopped " + type.ToString());
                    t.Stop();
                    t.Dispose();
                    t = null;
                    _timers.Remove(type);
                }
            }
        }

        public static void StopAll()
        {
            TimerType[] keys = null;
            lock (_timers)
            {
                // Keys are copied under the lock so StopTimer, which removes entries, can run
                // afterward without breaking the enumeration.
                keys = _timers.Keys.ToArray();
            }
            foreach (TimerType key in keys)
            {
                StopTimer(key);
            }
        }
    }
}
