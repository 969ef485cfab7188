/*
 * How the target is reached: directly or through a subsystem, values 0 to 2.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum TProgramMethods
    {
        program_DIRECT=0,
        program_INDIRECT_CONNECTED_SUB_SYSTEM=1,
        program_INDIRECT_INTEGRATED_SUB_SYSTEM=2
    }
}
