/*
 * Members take values 0 to 7 in order, so each can serve as a bit index into an 8-bit status byte;
 * ready is 7, erase error 5.
 */
using System.Diagnostics.CodeAnalysis;

namespace FlasherCommunicator.FlasherDefinitions
{
    [SuppressMessage("Microsoft.Naming", "CA1712:DoNotPrefixEnumValuesWithTypeName")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
    public enum TSRD0Bits
    {
        sr0_RESERVED_0,
        sr0_RESERVED_1,
        sr0_RESERVED_2,
        sr0_EXCESSIVE_PROGRAM_DATA,
        sr0_PROGRAM_ERROR,
        sr0_ERASE_ERROR,
        sr0_RESERVED_6,
        sr0_READY
    }
}
