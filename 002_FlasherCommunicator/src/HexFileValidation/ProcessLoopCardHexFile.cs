using FlasherCommunicator.HexFileCheck;
using FlasherCommunicator.FlasherDefinitions;

namespace FlasherCommunicator.HexFileValidation
{
    /// <summary>
    /// Checks a loop card hex file.
    /// </summary>
    public class ProcessLoopCardHexFile
    {
        /// <summary>
        /// Reads the file by the loop card rules; the HexFileCode name of the result.
        /// </summary>
        public string HexFileResult(string filePath)
        {
            return HexFileReader.Read(filePath, true).ToString();
        }
    }
}
