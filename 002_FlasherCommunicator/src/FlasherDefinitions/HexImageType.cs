/*
 * Kind of image held in a hex file; 0 marks invalid.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum HexImageType
    {
        E_HEX_IMG_INVALID = 0,
        E_HEX_IMG_BOOTLOADER,
        E_HEX_IMG_APPLICATION,
        E_HEX_IMG_COMBINED
    }
}
