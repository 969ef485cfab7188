using System;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceFactory
{
    /// <summary>
    /// Used for close, transmit and receive failures. Reason says which one, and OwnerChannel says
    /// which communicator.
    /// </summary>
    public class TOnChannelFailureArgs : EventArgs
    {
        /// <summary>
        /// Owner object that triggered this event.
        /// </summary>
        public IDeviceCommunicator OwnerChannel { get; private set; }

        /// <summary>
        /// An enumerated type representing communicator failures.
        /// </summary>
        public ComFailTypes Reason { get; private set; }

        /// <summary>
        /// C'Tor for an event arguments object.
        /// </summary>
        /// <param name="owner_channel">An owner channel of a COM port type.</param>
        /// <param name="_reason">Enumerated communication failure reason.</param>
        public TOnChannelFailureArgs(IDeviceCommunicator owner_channel, ComFailTypes _reason)
        {
            OwnerChannel = owner_channel;
            Reason = _reason;
        }
    }
}
