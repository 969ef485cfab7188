using System;

namespace FlasherCommunicator.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// Converts a string of hex digit pairs, e.g. "F5DF", to its bytes.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int count = 0; count < bytes.Length; count++)
            {
                bytes[count] = Convert.ToByte(hex.Substring(count * 2, 2), 16);
            }
            return bytes;
        }
    }
}
