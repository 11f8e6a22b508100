/*
 * Provides a process-wide clock tick. The static constructor runs on first use of TimeUtil and
 * starts one background thread that sleeps 999 ms, raises the static TimeTick event with a null
 * sender, and repeats. Handlers run on that thread, so their run time adds to the interval, and
 * their exceptions are logged so the loop continues.
 */
using System;
using System.Threading;

namespace Utils
{
    public class TimeUtil
    {
        static Thread _thread;
        static TimeUtil()
        {
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }


        public static event EventHandler TimeTick;

        public static void Run()
        {
            while (true)
            {
                Thread.Sleep(999);
                if (TimeTick != null)
                {
                    try
                    {
                        TimeTick(null, new EventArgs());
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Log(ex, "");
                    }
                }
            }
        }
    }
}
