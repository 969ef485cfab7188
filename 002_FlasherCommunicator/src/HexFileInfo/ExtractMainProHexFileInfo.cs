using System.Collections.Generic;
using FlasherCommunicator.HexFileCheck;
using FlasherCommunicator.FlasherDefinitions;

namespace FlasherCommunicator.HexFileInfo
{
    /// <summary>
    /// Checks a main processor hex file and gives its information.
    /// </summary>
    public class ExtractMainProHexFileInfo
    {
        /// <summary>
        /// Bytes written by one packet.
        /// </summary>
        public const int PACKET_SIZE = 128;

        /// <summary>
        /// Reads the file by the main processor rules; the HexFileCode name of the result.
        /// </summary>
        public string VerifyHexFile(string filePath)
        {
            return HexFileReader.Read(filePath, false).ToString();
        }

        /// <summary>
        /// The image's information (see HexFileReader.ImageInfo) and the last progress its programming
        /// publishes, the end the window and the command line compare with; fills PanelAppInfo.
        /// </summary>
        public List<object> ExtractAPPBInfo()
        {
            List<object> info = HexFileReader.ImageInfo();
            PanelAppInfo.valid = (bool)info[4];
            PanelAppInfo.product_code = (byte)info[5];
            PanelAppInfo.protocols_support = (byte)info[6];
            PanelAppInfo.program_flag_1 = (byte)info[7];
            PanelAppInfo.program_flag_2 = (byte)info[8];
            PanelAppInfo.pcb_no = (ushort)info[9];
            PanelAppInfo.minor_sw_rev = (byte)info[10];
            PanelAppInfo.major_sw_rev = (byte)info[11];
            // The packet count, plus one past 100: MainProcWorkFlow's progress steps over 101, the refusal.
            info.Add(PacketCount() > 100 ? PacketCount() + 1 : PacketCount());
            return info;
        }

        /// <summary>
        /// Packets that write the image read last: its length / 128, rounded up.
        /// </summary>
        public static int PacketCount()
        {
            return (FlasherGlobalDefinitions.Image.Length + PACKET_SIZE - 1) / PACKET_SIZE;
        }
    }
}
