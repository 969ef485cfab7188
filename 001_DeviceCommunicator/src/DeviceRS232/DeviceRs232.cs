/*
 * Carries byte arrays to and from a named serial port and reports each outcome through the
 * interface's events. OpenConnection creates the port and hooks its receive and error handlers.
 * Transmit writes synchronously on the caller's thread, while received data and port errors arrive
 * on the port's own event thread. CloseConnection unhooks and releases the port. Every failure
 * after opening is turned into a channel-failure event rather than an exception.
 */
using System;
using System.IO.Ports;
using System.Linq;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceRS232
{
    /// <summary>
    /// RS232 device on a serial port: 115200 baud, 8 data bits, no parity, one stop bit.
    /// </summary>
    public class DeviceRs232 : IDeviceCommunicator
    {
        private const int BAUD_RATE = 115200;

        private string      port_name;
        /// <summary>
        /// Exists only between OpenConnection and a successful CloseConnection; it is null before
        /// the first open and after a close.
        /// </summary>
        private SerialPort  serial_port;

        /// <summary>
        /// C'Tor for the port of this name, e.g. "COM3".
        /// </summary>
        public DeviceRs232(string portName)
        {
            port_name = portName;
            IsOpen = false;
        }

        #region IDeviceCommunicator member implementation

        public bool IsOpen { get; private set; }

        public string Port
        {
            get
            {
                return port_name;
            }
        }

        public bool Present
        {
            get
            {
                // Compares against the names the OS reports with an exact, case-sensitive match,
                // so "com3" is not found when the OS lists "COM3".
                return SerialPort.GetPortNames().Contains(port_name);
            }
        }

        public DeviceTypes DeviceType
        {
            get
            {
                return DeviceTypes.RS232;
            }
        }

        public event EventHandler<TOnTxCompleteArgs> OnTxComplete;
        public event EventHandler<TOnRxReceivedArgs> OnRxReceived;
        public event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        public event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        public void CloseConnection()
        {
            // Does nothing when not open. Handlers are detached before Close so no receive or
            // error event fires on a released port. A failure anywhere in teardown is reported as
            // a CloseConnection failure and never thrown.
            if (IsOpen)
            {
                try
                {
                    IsOpen = false;
                    serial_port.DataReceived -= DataReceived;
                    serial_port.ErrorReceived -= ErrorReceived;
                    serial_port.Close();
                    serial_port.Dispose();
                    serial_port = null;
                    NotifyChannelClosed(new TOnChannelClosedArgs(this));
                }
                catch
                {
                    NotifyChannelFailure(new TOnChannelFailureArgs(this, ComFailTypes.CloseConnection));
                }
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

        public void NotifyRxReceived(TOnRxReceivedArgs args)
        {
            OnRxReceived?.Invoke
                (this, args);
        }

        public void NotifyTxComplete(TOnTxCompleteArgs args)
        {
            OnTxComplete?.Invoke
                (this, args);
        }

        /// <summary>
        /// Opens the port; the port's own exception tells why it can't be opened.
        /// </summary>
        public bool OpenConnection()
        {
            // Reopening first closes the current port, which raises the closed event.
            if (IsOpen)
            {
                CloseConnection();
            }

            serial_port = new SerialPort(port_name, BAUD_RATE, Parity.None, 8, StopBits.One);
            serial_port.DataReceived += DataReceived;
            serial_port.ErrorReceived += ErrorReceived;
            // Exceptions from Open reach the caller and leave IsOpen false, so a return always
            // means true.
            serial_port.Open();
            IsOpen = true;

            return IsOpen;
        }

        public void Transmit(byte[] data)
        {
            // Data sent while closed is dropped without any event; the completion event follows
            // only after Write has returned.
            if (IsOpen)
            {
                try
                {
                    serial_port.Write(data, 0, data.Length);
                    NotifyTxComplete(new TOnTxCompleteArgs(this, data));
                }
                catch
                {
                    NotifyChannelFailure(new TOnChannelFailureArgs(this, ComFailTypes.Transmit));
                }
            }
        }

        #endregion

        /// <summary>
        /// Passes the bytes received to the owner.
        /// </summary>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // Reads only what is buffered at this moment; if Read returns fewer bytes, e.g. 6
                // of 10, the array is trimmed to 6, and a zero-byte read raises nothing.
                byte[] rx_data = new byte[serial_port.BytesToRead];
                int rx_read_count = serial_port.Read(rx_data, 0, rx_data.Length);
                if (rx_read_count > 0)
                {
                    Array.Resize(ref rx_data, rx_read_count);
                    NotifyRxReceived(new TOnRxReceivedArgs(this, rx_data));
                }
            }
            catch
            {
                // A read failure goes down the same path as a port error, so both surface as a
                // Receive failure.
                ErrorReceived(sender, null);
            }
        }

        private void ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            NotifyChannelFailure(new TOnChannelFailureArgs(this, ComFailTypes.Receive));
        }
    }
}
