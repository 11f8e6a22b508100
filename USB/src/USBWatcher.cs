/*
 * Wraps two WMI event watchers on root\CIMV2 that report Win32_PnPEntity instances being created
 * and deleted, polled at the given interval, and passes their events to the caller's handlers.
 * Dispose stops and releases whichever watchers exist.
 */
using System;
using System.Management;

using Utils;
namespace USB
{
    public class USBWatcher : IDisposable
    {
        public USBWatcher()
        {

        }

        private ManagementEventWatcher insertWatcher = null;
        private ManagementEventWatcher removeWatcher = null;
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;
                // A null handler skips its watcher, so insertions or removals can be watched on
                // their own.
                if (usbInsertHandler != null)
                {
                    // WITHIN withinInterval makes WMI poll for new instances at that rate;
                    // USBManager passes 500 ms.
                    WqlEventQuery insertQuery = new WqlEventQuery("__InstanceCreationEvent", withinInterval,
                                                                                             "TargetInstance isa 'Win32_PnPEntity'");
                    insertWatcher = new ManagementEventWatcher(insertQuery);
                    insertWatcher.EventArrived += usbInsertHandler;
                    // Events reach the handler on a WMI thread from Start until Stop.
                    insertWatcher.Start();
                }
                if (usbRemoveHandler != null)
                {
                    WqlEventQuery removeQuery = new WqlEventQuery("__InstanceDeletionEvent", withinInterval,
                                                                                            "TargetInstance isa 'Win32_PnPEntity'");
                    removeWatcher = new ManagementEventWatcher(removeQuery);
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                }
                return true;
            }
            catch (Exception)
            {
                // On any failure, whichever watchers were already started are stopped and
                // released, and false is returned.
                this.RemoveUSBEventWatcher();
                return false;
            }
        }//add watcher

        public void Dispose()
        {
            this.RemoveUSBEventWatcher();
        }

        /// <summary>
        /// Each field is set to null after disposal, so a second call, such as Dispose after a
        /// failed add, does nothing.
        /// </summary>
        private void RemoveUSBEventWatcher()
        {
            try
            {
                if (insertWatcher != null)
                {
                    insertWatcher.Stop();
                    insertWatcher.Dispose();
                    insertWatcher = null;
                }
                if (removeWatcher != null)
                {
                    removeWatcher.Stop();
                    removeWatcher.Dispose();
                    removeWatcher = null;
                }
            }//try
            catch (Exception ex)
            {
                LogUtil.Log(ex, "");
            }
        }//remove
    }
}
