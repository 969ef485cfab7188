using System;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceFtdiUSB
{
    /// <summary>
    /// ************* STUB *************
    /// </summary>
    public class DeviceFtdiUsb : IDeviceCommunicator
    {
        #region IDeviceCommunicate interface

        /// <summary>
        /// Every member except Present throws NotImplementedException, including event
        /// subscription. An instance obtained by asking for USB_FTDI explicitly throws on first
        /// use.
        /// </summary>
        bool IDeviceCommunicator.IsOpen
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        string IDeviceCommunicator.Port
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Always false, so Auto detection never selects FTDI.
        /// </summary>
        bool IDeviceCommunicator.Present
        {
            get
            {
                return false;   // No FTDI driver in this build.
            }
        }

        DeviceEnums.DeviceTypes IDeviceCommunicator.DeviceType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        event EventHandler<DeviceFactory.TOnTxCompleteArgs> IDeviceCommunicator.OnTxComplete
        {
            add
            {
                throw new NotImplementedException();
            }

            remove
            {
                throw new NotImplementedException();
            }
        }

        event EventHandler<DeviceFactory.TOnRxReceivedArgs> IDeviceCommunicator.OnRxReceived
        {
            add
            {
                throw new NotImplementedException();
            }

            remove
            {
                throw new NotImplementedException();
            }
        }

        event EventHandler<DeviceFactory.TOnChannelFailureArgs> IDeviceCommunicator.OnChannelFailure
        {
            add
            {
                throw new NotImplementedException();
            }

            remove
            {
                throw new NotImplementedException();
            }
        }

        event EventHandler<DeviceFactory.TOnChannelClosedArgs> IDeviceCommunicator.OnChannelClosed
        {
            add
            {
                throw new NotImplementedException();
            }

            remove
            {
                throw new NotImplementedException();
            }
        }

        void IDeviceCommunicator.CloseConnection()
        {
            throw new NotImplementedException();
        }

        void IDeviceCommunicator.NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            throw new NotImplementedException();
        }

        void IDeviceCommunicator.NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            throw new NotImplementedException();
        }

        void IDeviceCommunicator.NotifyRxReceived(TOnRxReceivedArgs args)
        {
            throw new NotImplementedException();
        }

        void IDeviceCommunicator.NotifyTxComplete(TOnTxCompleteArgs args)
        {
            throw new NotImplementedException();
        }

        bool IDeviceCommunicator.OpenConnection()
        {
            throw new NotImplementedException();
        }

        void IDeviceCommunicator.Transmit(byte[] data)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
