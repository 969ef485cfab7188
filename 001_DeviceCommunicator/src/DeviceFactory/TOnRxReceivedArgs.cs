using System;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceFactory
{
    public class TOnRxReceivedArgs : EventArgs
    {
        /// <summary>
        /// Owner object that triggered this event.
        /// </summary>
        public IDeviceCommunicator OwnerChannel { get; private set; }

        /// <summary>
        /// Data from the receive action.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// C'Tor for an event arguments object.
        /// </summary>
        /// <param name="owner_channel">An owner channel of a COM port type.</param>
        /// <param name="_data">Data from a background worker.</param>
        public TOnRxReceivedArgs(IDeviceCommunicator owner_channel, byte[] _data)
        {
            OwnerChannel = owner_channel;
            // Stores the array reference, not a copy. The RS232 and Segger readers allocate a
            // fresh array for each read, so handlers may keep it.
            Data = _data;
        }
    }
}
