// Stand-in for SEGGER's USB Bulk .NET wrapper (Segger.UsbBulkDevice), which can't be had here.
// Only the members that DeviceCommunicator calls. There is no USB: the one attached device is the
// serial line named by the environment variable SEGGER_USB_DEVICE, opened with System.IO.Ports;
// no device is attached when that variable is unset.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace Segger
{
    /// <summary>
    /// A USB bulk device, played by the serial line named in SEGGER_USB_DEVICE.
    /// </summary>
    public class UsbBulkDevice : IDisposable
    {
        private const string DEVICE_VARIABLE = "SEGGER_USB_DEVICE";

        private static readonly List<uint> allowed_devices = new List<uint>();

        private SerialPort serial_port;

        /// <summary>
        /// Number of attached devices of an allowed vendor and product id.
        /// </summary>
        public static int DeviceCount
        {
            get
            {
                return GetAvailableDeviceList().Count;
            }
        }

        /// <summary>
        /// Allows devices of this vendor and product id to be listed.
        /// </summary>
        public static void AddAllowedDeviceItem(ushort vendor_id, ushort product_id)
        {
            allowed_devices.Add(((uint)vendor_id << 16) | product_id);
        }

        /// <summary>
        /// Ids of the attached devices.
        /// </summary>
        public static List<int> GetAvailableDeviceList()
        {
            var device_list = new List<int>();
            string path = Environment.GetEnvironmentVariable(DEVICE_VARIABLE);
            if ((allowed_devices.Count > 0) && !string.IsNullOrEmpty(path) && File.Exists(path))
            {
                device_list.Add(0);
            }
            return device_list;
        }

        /// <summary>
        /// Opens the device of this id.
        /// </summary>
        public UsbBulkDevice(int device_id)
        {
            serial_port = new SerialPort(Environment.GetEnvironmentVariable(DEVICE_VARIABLE));
            serial_port.Open();
        }

        public bool IsOpened
        {
            get
            {
                return (serial_port != null) && serial_port.IsOpen;
            }
        }

        /// <summary>
        /// Discards the bytes received and not read.
        /// </summary>
        public void FlushRx()
        {
            serial_port.DiscardInBuffer();
        }

        /// <summary>
        /// Reads what has arrived, waiting up to timeout ms; 0 on a time-out.
        /// </summary>
        public int ReadTimed(byte[] data, int timeout)
        {
            serial_port.ReadTimeout = timeout;
            try
            {
                return serial_port.Read(data, 0, data.Length);
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Writes all of data, waiting up to timeout ms; the count written.
        /// </summary>
        public int WriteTimed(byte[] data, int timeout)
        {
            serial_port.WriteTimeout = timeout;
            serial_port.Write(data, 0, data.Length);
            return data.Length;
        }

        public void Close()
        {
            serial_port.Close();
        }

        public void Dispose()
        {
            serial_port.Dispose();
        }
    }
}
