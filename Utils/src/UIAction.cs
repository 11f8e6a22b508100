/*
 * Runs actions on the WPF application's dispatcher thread from any thread. Run executes
 * synchronously and inline when already on that thread, while RunAsync queues the action and can
 * chain a follow-up. The DelayRun methods sleep on a new background thread and then call Run.
 * Every path logs exceptions through LogUtil, and when there is no Application or dispatcher the
 * action is silently skipped.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Utils
{
    public class UIAction
    {
        public static void DelayRun(Action action, int time)
        {
            var thread = new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(time);
                Run(action);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void DelayRunFunction(Func<bool> action, int time)
        {
            var thread = new System.Threading.Thread(() =>
            {
                System.Threading.Thread.Sleep(time);
                // The function's bool result is discarded; the function is wrapped only to fit
                // Run's Action parameter.
                Run(() => { action(); });
            });
            thread.IsBackground = true;
            thread.Start();
        }




        public static void Run(Action action)
        {
            try
            {
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    // On the dispatcher thread the action runs directly, so its exceptions reach
                    // the outer catch. From any other thread, Invoke blocks the caller until the
                    // action finishes.
                    if (System.Threading.Thread.CurrentThread == Application.Current.Dispatcher.Thread)
                    {
                        action();
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            try
                            {
                                action();
                            }
                            catch (Exception ex)
                            {
                                LogUtil.Log(ex, "");
                            }

                        }), null);
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }

        public static void RunAsync(Action action, Action continueWith = null)
        {
            try
            {
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    var operation = Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Log(ex, "");
                        }

                    }), null);
                    // Once the first operation completes, the follow-up is queued through
                    // RunAsync. Because the inner catch absorbs failures, the follow-up still runs
                    // after an action that threw; an aborted operation skips it.
                    operation.Task.ContinueWith(t =>
                    {
                        if (continueWith != null) RunAsync(continueWith);
                    }, TaskContinuationOptions.OnlyOnRanToCompletion);
                }

            }
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }
    }
}
