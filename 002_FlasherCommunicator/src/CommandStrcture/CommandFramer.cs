using System.Linq;
using FlasherCommunicator.HexFileCheck;
using FlasherCommunicator.FlasherDefinitions;
using FlasherCommunicator.Utilities;

namespace FlasherCommunicator.CommandStrcture
{
    /// <summary>
    /// Builds the byte commands sent to the flasher. Each builder also stores its result in the
    /// shared SendBytes, so SendBytes always holds the last command built.
    /// </summary>
    public class CommandFramer
    {
        internal static byte[] SendBytes = new byte[10];
        internal static string sData = string.Empty;
        /// <summary>
        /// Set only by CMND_WRITE_ID_CHECK. Until that runs it holds the enum default,
        /// processor_M16C.
        /// </summary>
        internal static TProcessor processor;
        /**
        * Builds the command that sets the panel peripheral into boot mode
        * 
        * @returns {byte[]} - command bytes
        */
        internal static byte[] CMND_USER_SET_BOOT_MODE_ON_PANEL_PERIPHERAL()
        {
            byte[] send_bytes = { 0x06 };
            SendBytes = send_bytes;
            return send_bytes;
        }
        /**
        * Writing the arbitrary ID indication 
        * This is known as ID CODE CHECK WRITE command 
        * 
        * @returns {byte[]} - command bytes
        */
        internal static byte[] CMND_WRITE_ID_CHECK()
        {
            string ID_Code = string.Empty;
            int bytes = 7;
                        
            for(int count = 0; count < bytes; count++)
            {
                ID_Code += FlasherGlobalDefinitions.TiDArray[count].ToString("X2");
            }
            processor = FlasherGlobalDefinitions.Processor;
            // The M16C family prefix is "F5"+"DF"+"FF"+"0F"+"07" = "F5DFFF0F07". The other
            // processors get "F5DFFF"+"000"+"7" = "F5DFFF0007". Both are ten hex digits.
            if(processor == TProcessor.processor_M16C || processor == TProcessor.processor_M16C64 || processor == TProcessor.processor_M16C62P)
            {
                ID_Code = 0xF5.ToString("X") + 0xDF.ToString("X") + 0xFF.ToString("X") + 15.ToString("X2") + 7.ToString("X2");
            }
            else
            {
                ID_Code = 0xF5.ToString("X") + 0xDF.ToString("X") + 0xFF.ToString("X") + 0.ToString("X3") + 7.ToString("X");
            }

            // Appends the seven ID bytes as two digits each, giving 10 + 14 = 24 digits, or 12
            // bytes.
            for (int count = 0; count < bytes; count++)
            {
                ID_Code += FlasherGlobalDefinitions.TiDArray[count].ToString("X2");
            }

                return SendBytes = Utils.StringToByteArray(ID_Code);
        }

        /**
        * Read protocol version of the currently stored boot firmware, should comply with flasher versions written for
        * 
        * @returns {byte[]} - command bytes
        */
        internal static byte[] CMND_READ_BOOT_VERSION()
        {
            byte[] ReadBootVersionCMND = { 0xFB };
            SendBytes = ReadBootVersionCMND;
            return ReadBootVersionCMND;
        }

        /**
        * Check the status of the ID CHECK, use if last write failed.  As a reminder, this is disabled once first block is erased
        * 
        * @returns {byte[]} - command bytes
        */
        internal static byte[] CMND_CHECK_ID_STATUS()
        {
            byte[] checkIDStatusCMND = { 0x70 };
            SendBytes = checkIDStatusCMND;
            return checkIDStatusCMND;
        }
        /**
        * Reads the product code from the target device
        * 
        */
        internal static byte[] CMND_CHECK_PRODUCT_CODE()
        {

            // Reads the processor saved by CMND_WRITE_ID_CHECK, so call that first or the M16C
            // frame is built. Each branch gives six hex digits, e.g. "FF"+"000"+"C" = "FF000C".
            // The last branch gives "FF"+"C0"+"00" = "FFC000".
            if (processor == TProcessor.processor_M16C)
            {
                //M16C
                sData = 0xFF.ToString("X") + 0.ToString("X3") + 12.ToString("X");
            }
            else if (processor == TProcessor.processor_M16C62P)
            {
                //M16C extension
                sData = 0xFF.ToString("X") + 0.ToString("X3") + 10.ToString("X");
            }
            else if (processor == TProcessor.processor_M16C64)
            {
                sData = 0xFF.ToString("X") + 0.ToString("X3") + 8.ToString("X");
            }
            else
            {
                sData = 0xFF.ToString("X") + 0xC0.ToString("X") + 0.ToString("X2");
            }

            return SendBytes = Utils.StringToByteArray(sData);
        }

        /**
        * Erase all blocks
        * 
        */
        internal static byte[] CMND_ERASE_BLOCKS()
        {
            byte[] checkEraseBlocksCMND = { 0xA7, 0xD0 };
            SendBytes = checkEraseBlocksCMND;
            return checkEraseBlocksCMND;
        }
        /**
        * Check the status of the erase block operation
        * 
        */
        internal static byte[] CMND_CHECK_BLOCKS_ERASED()
        {
            byte[] checkEraseBlocksStatus = { 0x70 };
            SendBytes = checkEraseBlocksStatus;
            return checkEraseBlocksStatus;
        }

        /**
        * Program one 256 byte page: address bits 8-15 and 16-23, then the page's bytes
        * 
        * @returns {byte[]} - command bytes
        */
        internal static byte[] CMND_PROGRAM_PAGE(uint address, byte[] page_data)
        {
            // Throws if page_data is null. An empty page gives a three-byte command.
            byte[] programPageCMND = new byte[3 + page_data.Length];
            programPageCMND[0] = 0x41;
            // Address bits 0-7 are not sent, so the address should sit on a 256-byte boundary.
            // Bits above 23 are cut off by the byte cast. For example, 0x0F1200 sends 0x12 then
            // 0x0F.
            programPageCMND[1] = (byte)(address >> 8);
            programPageCMND[2] = (byte)(address >> 16);
            page_data.CopyTo(programPageCMND, 3);
            SendBytes = programPageCMND;
            return programPageCMND;
        }

        /**
        * Check the status of the program page operation
        * 
        */
        internal static byte[] CMND_PROGRAM_PAGE_STATUS()
        {
            // This is the same single byte as the ID and erase status commands. The caller decides
            // how to read the reply.
            byte[] programPage_CMND = { 0x70 };
            SendBytes = programPage_CMND;
            return programPage_CMND;
        }
    }
}
