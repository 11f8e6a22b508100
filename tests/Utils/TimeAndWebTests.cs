/*
 * Three timing and network checks: the static TimeUtil.TimeTick event fires about once a second,
 * LazyBackgroundWorker merges calls made during a run into one further run, and WebClientUtil
 * fetches text and a file from a local HttpListener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Xunit;

namespace Tests.Utils
{
    public class TimeAndWebTests
    {
        [Fact]
        public void TimeUtilTicksAboutEverySecond()
        {
            int ticks = 0;
            // Interlocked is used because the ticks arrive on another thread.
            EventHandler handler = (s, e) => Interlocked.Increment(ref ticks);
            TimeUtil.TimeTick += handler;
            try
            {
                Thread.Sleep(2500);
            }
            finally
            {
                TimeUtil.TimeTick -= handler;
            }

            // In 2.5 seconds, a one-second tick can fire one to three times, depending on when the
            // timer's phase falls.
            Assert.InRange(ticks, 1, 3);
        }

        [Fact]
        public void LazyBackgroundWorkerRunsOnceMoreForAllCallsMadeWhileItRuns()
        {
            int runs = 0;
            var started = new SemaphoreSlim(0);
            var release = new ManualResetEventSlim();
            // The action counts a run, signals that it started, then blocks until released, so
            // later calls land while it is still running.
            var worker = new LazyBackgroundWorker(() =>
            {
                Interlocked.Increment(ref runs);
                started.Release();
                release.Wait();
            });

            worker.Run();
            Assert.True(started.Wait(2000));
            worker.Run();
            worker.Run();
            // These three calls arrive during the first run and must yield exactly one more run,
            // not three.
            worker.Run();
            release.Set();

            Assert.True(started.Wait(2000));
            // No third run may start within 300 ms, so runs ends at 2.
            Assert.False(started.Wait(300));
            Assert.Equal(2, runs);

            // Once idle, a new call must start a run again.
            worker.Run();
            Assert.True(started.Wait(2000));
        }

        [Fact]
        public async Task WebClientUtilDownloadsTextAndFiles()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped so
            // HttpListener can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                Task serving = Task.Run(() =>
                {
                    // The server answers exactly two requests and then ends, so the final check
                    // shows that both arrived.
                    for (int i = 0; i < 2; i++)
                    {
                        var context = server.GetContext();
                        // The body echoes the path with non-ASCII text, which checks that the
                        // download decodes UTF-8.
                        byte[] body = Encoding.UTF8.GetBytes("标记 " + context.Request.Url.AbsolutePath);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                string url = "http://127.0.0.1:" + port;
                string path = Path.GetTempFileName();
                try
                {
                    Assert.Equal("标记 /text", WebClientUtil.Download(url + "/text"));
                    WebClientUtil.DownloadFile(url + "/file", path);
                    Assert.Equal("标记 /file", File.ReadAllText(path));
                }
                finally
                {
                    File.Delete(path);
                }
                Assert.Same(serving, await Task.WhenAny(serving, Task.Delay(5000)));
            }
        }
    }
}
