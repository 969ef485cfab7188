/*
 * Drives a USB bulk device through two background workers, one queuing and writing outgoing data,
 * one polling for incoming data. Their results come back to this object through the Notify
 * methods, which raise its events. OpenConnection takes the first available device, flushes stale
 * input and starts both workers. CloseConnection stops the transmit worker and then the receive
 * worker, waits for each to finish, and only then closes the device. Transmit merely hands data to
 * the transmit worker's queue.
 */
using System;
using System.Linq;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceSeggerUSB
{
    /// <summary>
    /// USB device using SEGGER's USB Bulk.
    /// 
    /// Use the vendor's VID and PID to find device
    /// </summary>
    public class DeviceSeggerUsb : IDeviceCommunicator
    {
        private const string    ADVANCED_USB_SERIAL_NO = "AE000001";
        private const ushort    ADVANCED_VENDOR_ID = 0x1D26;
        private const ushort    ADVANCED_PRODUCT_ID = 0x0002;
        private const uint      ADVANCED_VID_PID =  0x1D260002;
        private const string    ADVANCED_DESCRIPTION = "USB Control Panel";

        private const string    USB_PORT_NAME = "USB";

        private Segger.UsbBulkDevice    usb_device;
        private int                     advanced_device_id;
        /// <summary>
        /// Set for the whole of CloseConnection; it blocks re-entry and makes Transmit drop data
        /// during teardown.
        /// </summary>
        private bool                    channel_is_closing;
        private SeggerUsbTxThread       tx_thread;
        private SeggerUsbRxThread       rx_thread;

        #region IDeviceCommunicate interface

        public event EventHandler<TOnTxCompleteArgs> OnTxComplete;
        public event EventHandler<TOnRxReceivedArgs> OnRxReceived;
        public event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        public event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        public bool IsOpen { get; private set; }
        public bool Present
        {
            get
            {
                // Counts attached devices, so it can be true while this channel is closed.
                return (Segger.UsbBulkDevice.DeviceCount > 0);
            }
        }

        public string Port
        {
            get
            {
                return USB_PORT_NAME;
            }
            // Assignments are ignored; Port always reads "USB".
            set { }
        }
        
        public DeviceTypes DeviceType
        {
            get
            {
                return DeviceEnums.DeviceTypes.USB_Segger;
            }
        }

        public void CloseConnection()
        {
            if (!channel_is_closing)
            {
                channel_is_closing = true;

                if (tx_thread != null)
                {
                    tx_thread.Terminate();
                    while (!tx_thread.ChannelClosed) System.Threading.Thread.Sleep(5);
                    tx_thread = null;
                }

                if (rx_thread != null)
                {
                    rx_thread.Terminate();
                    while (!rx_thread.ChannelClosed) System.Threading.Thread.Sleep(5);
                    rx_thread = null;
                }

                if (IsOpen)
                {
                    try
                    {
                        IsOpen = false;
                        // The device is closed and released only if it reports being open; the
                        // closed event is raised either way.
                        if (usb_device.IsOpened)
                        {
                            usb_device.Close();
                            usb_device.Dispose();
                            usb_device = null;
                        }
                        OnChannelClosed?.Invoke(this, new TOnChannelClosedArgs(this));
                    }
                    catch
                    {
                        OnChannelFailure?.Invoke
                            (this, 
                            new TOnChannelFailureArgs(this, ComFailTypes.CloseConnection));
                    }
                }
                channel_is_closing = false;
            }
        }


        public void NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            OnChannelClosed?.Invoke
                (this, args);
        }

        public void NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            OnChannelFailure?.Invoke
                (this, args);
        }

        public void NotifyTxComplete(TOnTxCompleteArgs args)
        {
            OnTxComplete?.Invoke
                (this, args);
        }

        public void NotifyRxReceived(TOnRxReceivedArgs args)
        {
            OnRxReceived?.Invoke
                (this, args);
        }

        public bool OpenConnection()
        {
            bool result = false;

            if (IsOpen)
            {
                CloseConnection();
            }

            // Picks the first device ID in the available list; with none, the method returns false
            // and nothing is started.
            if (FoundAEDevice(out advanced_device_id))
            {
                try
                {
                    usb_device = new Segger.UsbBulkDevice(advanced_device_id);
                }
                catch
                {
                    // A failed construction is treated the same as a device that did not open.
                    usb_device = null;
                }

                if ((usb_device != null) && (usb_device.IsOpened))
                {
                    // Discards input left over from before this open, so the receive worker starts
                    // with fresh data.
                    usb_device.FlushRx();
                    IsOpen = true;
                    result = true;
                    // The workers are created after IsOpen is set, and Transmit checks for the
                    // transmit worker, so data sent before this point is dropped.
                    tx_thread = new SeggerUsbTxThread(this, usb_device);
                    rx_thread = new SeggerUsbRxThread(this, usb_device);
                    tx_thread.Start();
                    rx_thread.Start();
                }
            }

            return result;
        }

        public void Transmit(byte[] write_buffer)
        {
            // Data is silently dropped unless the channel is open, not closing and has a running
            // transmit worker.
            if (IsOpen && !channel_is_closing && (tx_thread != null))
            {
                tx_thread.Transmit(write_buffer);
            }
        }

        #endregion

        public DeviceSeggerUsb()
        {
            IsOpen = false;
            channel_is_closing = false;

            // Registers the vendor/product ID pair on the static device class for every instance;
            // the factory creates one instance.
            Segger.UsbBulkDevice.AddAllowedDeviceItem(ADVANCED_VENDOR_ID, ADVANCED_PRODUCT_ID);
        }

        ~DeviceSeggerUsb()
        {
            // Tears down the workers and the device if the object is finalized without an explicit
            // close.
            CloseConnection();
        }

        private bool FoundAEDevice(out int first_available_device_id)
        {
            // For a list of {3, 5}, the out value is 3; for null or empty, it is 0 and the result
            // is false.
            var device_list = Segger.UsbBulkDevice.GetAvailableDeviceList();
            bool result = ((device_list != null) && (device_list.Count > 0));
            if (result)
            {
                first_available_device_id = device_list.First();
                return result;
            }
            else
            {
                first_available_device_id = 0;
                return result;
            }
        }
    }
}
