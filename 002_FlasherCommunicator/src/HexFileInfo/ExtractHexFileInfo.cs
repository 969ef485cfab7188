using System.Collections.Generic;
using FlasherCommunicator.HexFileCheck;
using FlasherCommunicator.FlasherDefinitions;

namespace FlasherCommunicator.HexFileInfo
{
    /// <summary>
    /// Information of the loop card image read last.
    /// </summary>
    public class ExtractHexFileInfo
    {
        /// <summary>
        /// The image's information (see HexFileReader.ImageInfo); fills AppInfo.
        /// </summary>
        public List<object> ReadHexFile()
        {
            List<object> info = HexFileReader.ImageInfo();
            AppInfo.valid = (bool)info[4];
            AppInfo.product_code = (byte)info[5];
            AppInfo.protocols_support = (byte)info[6];
            AppInfo.program_flag_1 = (byte)info[7];
            AppInfo.program_flag_2 = (byte)info[8];
            AppInfo.pcb_no = (ushort)info[9];
            AppInfo.minor_sw_rev = (byte)info[10];
            AppInfo.major_sw_rev = (byte)info[11];
            return info;
        }
    }
}
