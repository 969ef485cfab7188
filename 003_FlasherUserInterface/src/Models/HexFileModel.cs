namespace Flasher_UserInterface.Models
{
    /// <summary>
    /// A recently used hex file: its name, path and creation time.
    /// </summary>
    public class HexFileModel
    {
        public string HexFile { get; set; }
        public string HexPathName { get; set; }
        public string Time { get; set; }
    }
}
