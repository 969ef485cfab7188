namespace FlasherCommunicator.FlasherDefinitions
{
    /// <summary>
    /// A command sent to the main processor's boot loader.
    /// </summary>
    public class FlashCommand
    {
        public byte Id { get; set; }
    }
}
