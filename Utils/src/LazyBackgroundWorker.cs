using System;
using System.Threading;

namespace Utils
{
    /// <summary>
    /// 在后台线程执行一个动作；执行期间的多次Run只会在结束后再执行一次
    /// </summary>
    public class LazyBackgroundWorker
    {
        private readonly object _lock = new object();
        private readonly Action _action;
        private bool _isRunning;
        private bool _isPending;

        public LazyBackgroundWorker(Action action)
        {
            this._action = action;
        }

        public void Run()
        {
            lock (this._lock)
            {
                if (this._isRunning)
                {
                    this._isPending = true;
                    return;
                }
                this._isRunning = true;
            }

            var thread = new Thread(this.Work);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Work()
        {
            while (true)
            {
                try
                {
                    this._action();
                }
                catch (Exception ex)
                {
                    LogUtil.Log(ex, "");
                }

                lock (this._lock)
                {
                    if (!this._isPending)
                    {
                        this._isRunning = false;
                        return;
                    }
                    this._isPending = false;
                }
            }
        }
    }
}
