/*
 * Reasons a programming attempt can fail, numbered 0 to 3.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum ProgramFailures
    {
        Panel_Not_Connected = 0,
        Panel_Disconnected,
        Wrong_Panel,
        Program_Failed
    }
}
