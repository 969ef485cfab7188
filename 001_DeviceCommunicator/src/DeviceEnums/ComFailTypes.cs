/*
 * Failure reasons carried by channel-failure events, one per failing channel operation.
 */
namespace DeviceCommunicator.DeviceEnums
{
    public enum ComFailTypes
    {
        CloseConnection = 0,
        Transmit,
        Receive,
    }
}
