/*
 * Tracks Plug and Play devices whose WMI Service property equals a given service name, compared
 * after trimming and lower-casing. GetDevices queries Win32_PnPEntity once for the current list.
 * The constructor also starts a USBWatcher whose insert and remove notifications both go through
 * GetProperties, which raises DeviceInserted or DeviceRemoved with the device ID. Handlers run on
 * the thread that delivers the WMI event.
 */
using System;
using System.Management;
using System.Collections.Generic;
namespace USB
{
    public delegate void USBDeviceInsertedEventHandler(object sender, string deviceid);
    public delegate void USBDeviceRemovedEventHandler(object sender, string deviceid);
    public class USBManager
    {
        /// <summary>
        /// Fetches every property of every PnP entity, but only Service and DeviceID are used.
        /// </summary>
        private static readonly string sql = "Select * From Win32_PnPEntity";

        private USBWatcher _usbWatcher;

        public USBManager(string service)
        {
            this.Service = service;
            _usbWatcher = new USBWatcher();
            // 500 ms becomes the WITHIN polling interval of the WMI queries, so a change can be
            // reported up to about half a second late.
            _usbWatcher.AddUSBEventWatcher(this.OnUsbInserted, this.OnUsbRemoved, TimeSpan.FromMilliseconds(500));
        }

        public string Service
        {
            get;
            private set;
        }

        public List<string> GetDevices()
        {
            List<string> deviceIds = new List<string>();
            // Lower-cased once here. Each device's service name is trimmed and lower-cased before
            // the compare, so "HidUsb " matches the service "hidusb".
            var lowerService = this.Service.ToLower();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(sql))
            {
                foreach (ManagementObject mobj in searcher.Get())
                {
                    // Entities without a Service value are skipped. The list comes back empty when
                    // nothing matches.
                    object obj = mobj.GetPropertyValue("service");
                    if (obj != null)
                    {
                        string serviceName = obj.ToString().Trim().ToLower();
                        if (serviceName == lowerService)
                        {
                            var deviceid = mobj.GetPropertyValue("DeviceID").ToString().Trim();
                            deviceIds.Add(deviceid);
                        }//end service name
                    }//end 
                }//end foreach
            }//end using ManagementObjectSearcher
            return deviceIds;
        }//get devices

        public void OnUsbInserted(object sender, EventArrivedEventArgs args)
        {
            this.GetProperties(args.NewEvent, true);
        }//end

        /// <summary>
        /// Scans the event's properties for embedded objects, which is where WMI puts
        /// TargetInstance. Each embedded object that has a DeviceID and a matching Service raises
        /// one event.
        /// </summary>
        private void GetProperties(ManagementBaseObject mobj, bool isInsert)
        {
            var lowerService = this.Service.ToLower();
            foreach (PropertyData propertyData in mobj.Properties)
            {
                // Only embedded objects are checked; plain values such as the event's time stamp
                // are skipped.
                if (propertyData.Value is ManagementBaseObject)
                {
                    var subObj = propertyData.Value as ManagementBaseObject;
                    object deviceid = subObj.GetPropertyValue("DeviceID");
                    if (deviceid != null)
                    {
                        object obj = subObj.GetPropertyValue("service");
                        if (obj != null)
                        {
                            string serviceName = obj.ToString().Trim().ToLower();
                            if (serviceName == lowerService)
                            {
                                // Unlike in GetDevices, this ID is not trimmed.
                                var hardDeviceId = deviceid.ToString();
                                if (isInsert)
                                {
                                    // The delegate is copied first, so a handler removed on
                                    // another thread cannot turn it null between the check and the
                                    // call.
                                    var inserted = this.DeviceInserted;
                                    if (inserted != null)
                                    {
                                        inserted(this, hardDeviceId);
                                    }//end
                                }//end isInsert
                                else
                                {
                                    var removed = this.DeviceRemoved;
                                    if (removed != null)
                                    {
                                        removed(this, hardDeviceId);
                                    }//end
                                }//end
                            }//end service name
                        }
                    }
                }//end
            }//end foreach
        }//end method


        public void OnUsbRemoved(object sender, EventArrivedEventArgs args)
        {
            this.GetProperties(args.NewEvent, false);
        }//end on usb remove

        public event USBDeviceInsertedEventHandler DeviceInserted;
        public event USBDeviceRemovedEventHandler DeviceRemoved;

        /// <summary>
        /// Stops the WMI watchers. Nothing else in this class disposes them, so they run until this
        /// object is collected.
        /// </summary>
        ~USBManager()
        {
            _usbWatcher.Dispose();
        }
    }
}
