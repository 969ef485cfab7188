/*
 * Selects chip program, erase or read, with values 0 to 2.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum FlashAction
    {

        Flash_Action_Chip_Program = 0,
        Flash_Action_Chip_Erase = 1,
        Flash_Action_Chip_Read = 2
    }
}
