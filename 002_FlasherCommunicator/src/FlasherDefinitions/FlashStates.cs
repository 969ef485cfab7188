/*
 * Steps of a flashing sequence, numbered from 0 in declaration order, so inserting a member
 * renumbers every later one. CommandFramer builds command bytes for several of these steps, such
 * as boot version read, ID check write, block erase and page programming.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum FlashStates
    {
        flash_ENQUIRE_BASECARD_HAS_THIS_SUBSYSTEM = 0,
        flash_INITIALISATION_STAGE_VIA_BASECARD,
        flash_USER_SET_BOOT_MODE_ON_PANEL_PERIPHERAL,
        flash_INITIALISATION_STAGE,
        flash_INITIALISATION_STAGE_1_15,
        flash_INITIALISATION_STAGE_16,
        flash_SET_BAUD_RATE,
        flash_READ_BOOT_VERSION,
        flash_CLEAR_STATUS,
        flash_WRITE_ID_CHECK,
        flash_CHECK_ID_STATUS,
        flash_CHECK_PRODUCT_CODE,
        flash_READ_CALIBRATION_DATA,
        flash_ERASE_BLOCKS,
        flash_CHECK_BLOCKS_ERASED,
        flash_PROGRAM_PAGE,
        flash_PROGRAM_PAGE_STATUS,
        flash_PROGRAM_PAGE_READ_VERIFY,
        flash_PROGRAM_PAGE_CHECKSUM
    }
}
