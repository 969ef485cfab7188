/*
 * Members take values 0 to 7 in order, so each can index one bit of an 8-bit status byte; the two
 * ID check flags are 2 and 3, boot update complete is 7.
 */
using System.Diagnostics.CodeAnalysis;

namespace FlasherCommunicator.FlasherDefinitions
{
    [SuppressMessage("Microsoft.Naming", "CA1712:DoNotPrefixEnumValuesWithTypeName")]
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores")]
    public enum TSRD1Bits
    {
        sr1_RESERVED_0,			// 2.00:
        sr1_DATA_RX_TIME_OUT,	// 2.01:
        sr1_ID_CHECK_1,			// 2.02:
        sr1_ID_CHECK_2,			// 2.03:
        sr1_CHECKSUM_MATCH,		// 2.04:
        sr1_RESERVED_5,			// 2.05:
        sr1_RESERVED_6,			// 2.06:
        sr1_BOOT_UPDATE_COMPLETE	// 2.07:
    }
}
