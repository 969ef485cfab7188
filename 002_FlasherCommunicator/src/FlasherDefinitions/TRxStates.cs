/*
 * Result of receiving a packet: intact, corrupt or timed out.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum TRxStates
    {
        packet_INTACT=0,
        packet_CORRUPT,
        packet_TIMED_OUT
    }
}
