using System;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceFactory
{
    /// <summary>
    /// Carries only the channel; the communicators shown also pass themselves as the event sender.
    /// </summary>
    public class TOnChannelClosedArgs : EventArgs
    {
        /// <summary>
        /// Owner object that triggered this event.
        /// </summary>
        public IDeviceCommunicator OwnerChannel { get; private set; }

        /// <summary>
        /// C'Tor for an event arguments object.
        /// </summary>
        /// <param name="owner_channel">An owner channel of a COM port type.</param>
        public TOnChannelClosedArgs(IDeviceCommunicator owner_channel)
        {
            OwnerChannel = owner_channel;
        }
    }
}
