/*
 * Receive-side states, starting idle at 0, then waiting for acknowledgement or data.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum TrxState
    {
        E_RX_IDLE=0,
        E_RX_WAIT_FOR_ACK,
        E_RX_WAIT_FOR_DATA,
        WaitInDataReply,
        WriteRead
    }
}
