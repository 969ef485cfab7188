/*
 * Record kinds of a hex file, numbered from 0 in declaration order, HEX_NONE first.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum HexType
    {
        HEX_NONE,
        HEX_DATA,
        HEX_FILE_END,
        HEX_EXTENDED_SEG_ADDR,
        HEX_START_SEGMENT_ADDRESS,
        HEX_EXTENDED_LINEAR_ADDR,
        HEX_START_LINEAR_ADDR
    }
}
