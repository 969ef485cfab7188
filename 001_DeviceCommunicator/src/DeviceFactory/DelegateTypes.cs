/*
 * Callback signatures for transmit completion, data receipt, channel failure and channel closing;
 * the two data callbacks also receive the channel that raised them.
 */
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.DeviceFactory
{
    #region Communication 'callback public delegates

    public delegate void TOnTxComplete(IDeviceCommunicator owner_channel, byte[] data);
    public delegate void TOnRxReceived(IDeviceCommunicator owner_channel, byte[] data);
    public delegate void TOnChannelFailure(ComFailTypes reason);
    public delegate void TOnChannelClosed();

    #endregion

}
