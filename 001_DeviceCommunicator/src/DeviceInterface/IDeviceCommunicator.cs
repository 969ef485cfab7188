using System;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.DeviceFactory;

namespace DeviceCommunicator.DeviceInterface
{
    /// <summary>
    /// Further generic device communicator support.
    /// 
    /// Gives new capabilities to IDevice communicator.
    /// </summary>
    public interface IDeviceCommunicator
    {
        /// <summary>
        /// Implementations raise these with themselves as sender. The Segger communicator raises
        /// them from its workers' progress callbacks.
        /// </summary>
        event EventHandler<TOnTxCompleteArgs> OnTxComplete;
        event EventHandler<TOnRxReceivedArgs> OnRxReceived;
        event EventHandler<TOnChannelFailureArgs> OnChannelFailure;
        event EventHandler<TOnChannelClosedArgs> OnChannelClosed;

        /// <summary>
        /// Default is nothing is performed and false is returned.
        /// Device in status mode should be determined to be open.
        /// </summary>
        /// <returns>true is open, false otherwise.</returns>
        bool OpenConnection();
        /// <summary>
        /// Shut'er down.
        /// </summary>
        void CloseConnection();
        /// <summary>
        /// Tx processor.
        /// </summary>
        /// <param name="data">Tx data buffer.</param>
        void Transmit(byte[] data);

        /// <summary>
        /// Is the comm device open.
        /// </summary>
        bool IsOpen { get; }
        /// <summary>
        /// Device can report the communication 'port' designator.
        /// </summary>
        string Port { get; }
        /// <summary>
        /// True if port is present.
        /// </summary>
        bool Present { get; }
        /// <summary>
        /// Communication types used to determine factory generated instances.
        /// </summary>
        DeviceTypes DeviceType { get; }

        /// <summary>
        /// Public so that worker objects can raise the owner's events. Handlers run synchronously
        /// on the calling thread.
        /// </summary>
        void NotifyTxComplete(TOnTxCompleteArgs args);
        void NotifyRxReceived(TOnRxReceivedArgs args);
        void NotifyChannelFailure(TOnChannelFailureArgs args);
        void NotifyChannelClosed(TOnChannelClosedArgs args);
    }
}
