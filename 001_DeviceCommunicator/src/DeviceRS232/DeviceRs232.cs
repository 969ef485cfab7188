using System;
using DeviceCommunicator.DeviceFactory;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceRS232
{
    /// <summary>
    /// ************* STUB *************
    /// </summary>
    public class DeviceRs232 : IDeviceCommunicator
    {
        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public DeviceRs232(string portName)
        {
        }

        #region IDeviceCommunicator member implementation

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public bool IsOpen
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public string Port
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public bool Present
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public DeviceTypes DeviceType
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public event EventHandler<TOnTxCompleteArgs> OnTxComplete;

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public event EventHandler<TOnRxReceivedArgs> OnRxReceived;

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public event EventHandler<TOnChannelFailureArgs> OnChannelFailure;

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public void CloseConnection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public void NotifyChannelClosed(TOnChannelClosedArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public void NotifyChannelFailure(TOnChannelFailureArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public void NotifyRxReceived(TOnRxReceivedArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public void NotifyTxComplete(TOnTxCompleteArgs args)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public bool OpenConnection()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ************* STUB *************
        /// </summary>
        public void Transmit(byte[] data)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
