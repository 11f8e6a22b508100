using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using USB;
using Xunit;

namespace Tests.Usb
{
    public class UsbManagerTests
    {
        private static void Plug(string deviceId, string service)
        {
            Win32PnPEntityTable.Plug(new Dictionary<string, object>() { { "DeviceID", deviceId }, { "Service", service } });
        }

        /// <summary>
        /// Polls every 20 ms for up to five seconds. The Subset check then fails if any expected id
        /// is still missing, while extra ids are allowed.
        /// </summary>
        private static void WaitFor(ConcurrentQueue<string> ids, params string[] expected)
        {
            var clock = Stopwatch.StartNew();
            while (!expected.All(ids.Contains) && clock.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(20);
            }
            Assert.Subset(new HashSet<string>(ids), new HashSet<string>(expected));
        }

        [Fact]
        public void UsbManagerListsAndWatchesTheDevicesOfItsService()
        {
            // This device is plugged before the manager exists, so it can only be found by
            // listing. Its service " printertest " must still match "PrinterTest".
            Plug("USB\\VID_1FC9&PID_0001\\1", " printertest ");
            var manager = new USBManager("PrinterTest");
            var inserted = new ConcurrentQueue<string>();
            var removed = new ConcurrentQueue<string>();
            manager.DeviceInserted += (sender, id) => inserted.Enqueue(id);
            manager.DeviceRemoved += (sender, id) => removed.Enqueue(id);

            // Plugged after the handlers are attached, so an insertion event is expected. The
            // padded id comes back trimmed in GetDevices but unchanged in the event.
            Plug(" USB\\VID_1FC9&PID_0001\\2 ", "PRINTERTEST");
            // Belongs to another service, so it must never be listed or reported as inserted.
            Plug("USB\\VID_0781&PID_5567\\3", "UsbStorTest");

            Assert.Equal(new[] { "USB\\VID_1FC9&PID_0001\\1", "USB\\VID_1FC9&PID_0001\\2" }, manager.GetDevices().OrderBy(id => id));
            WaitFor(inserted, " USB\\VID_1FC9&PID_0001\\2 ");

            Win32PnPEntityTable.Unplug("USB\\VID_1FC9&PID_0001\\1");
            Win32PnPEntityTable.Unplug(" USB\\VID_1FC9&PID_0001\\2 ");
            Win32PnPEntityTable.Unplug("USB\\VID_0781&PID_5567\\3");
            // Waiting for one removal is enough here. The empty list below then shows that every
            // device of the service is gone.
            WaitFor(removed, "USB\\VID_1FC9&PID_0001\\1");

            Assert.Empty(manager.GetDevices());
            Assert.DoesNotContain("USB\\VID_0781&PID_5567\\3", inserted);
        }
    }
}
