/*
 * Validates one text line of a hex file: ValidHexFileRecord checks length, odd size, uppercase hex
 * digits and a trailing checksum, using HexStrToInt and AsciiNibbleToInt to turn digit pairs into
 * byte values, and leaves a code in debug_file_problem naming the failed check.
 */
namespace FlasherCommunicator.HexFileCheck
{
    public class ValidateHexFile
    {
        /// <summary>
        /// Reset to 0 on each call; 1 too short, 2 ':' at index 1, 3 even length, 4 bad digit, 10
        /// checksum mismatch.
        /// </summary>
        static int debug_file_problem;


        // Record indices:
        //
        // 00		: length
        // 01 & 02	: start address
        // 03		: record type
        // 04+		: data

        // Record types:
        // 0 - Data
        // 1 - EOF
        // 2 - extended segment address

        const int DATA_RECORD = 0;
        const int END_OF_FILE_RECORD = 1;
        const int EXTENDED_SEGMENT_ADDRESS = 2;
        const int EXTENDED_LINEAR_ADDRESS_RECORD = 4;

        const int MIN_HEX_RECORD = 11;

        public static bool ValidNibbleCharacter(char ch)
        {
            return ((ch >= '0') && (ch <= '9')) || ((ch >= 'A') && (ch <= 'F'));
        }

        public static bool ValidNibbleString(string s)
        {
            bool valid_nibble_string = false;

            // Empty strings fail; only uppercase hex digits pass, so 'a' fails.
            if (s.Length == 0)
            {
                return valid_nibble_string;
            }

            for (int i = 0; i < s.Length; i++)
            {
                if (!ValidNibbleCharacter(s[i]))
                {
                    return valid_nibble_string;
                }
            }

            valid_nibble_string = true;

            return valid_nibble_string;
        }

        public static bool ValidHexFileRecord(string s)
        {
            debug_file_problem = 0;

            bool valid_record = false;
            if (s.Length < MIN_HEX_RECORD)
            {
                debug_file_problem = 1;
                return valid_record;
            }

            if (s[1] == ':')
            {
                debug_file_problem = 2;
                return valid_record;
            }

            // One leading character plus whole byte pairs makes the length odd; 11 characters is
            // the shortest accepted.
            if ((s.Length % 2) == 0)
            {
                debug_file_problem = 3;
                return valid_record;
            }

            for (int i = 2; i < s.Length; ++i)
            {
                if ((s[i] < '0') || (s[i] > '9'))
                {

                    if ((s[i] < 'A') || (s[i] > 'F'))
                    {
                        debug_file_problem = 4;
                        return valid_record;
                    }
                }
            }

            int checksum, count_mod;

            // Pairs before the checksum pair: 11 characters give (11 - 3) / 2 = 4.
            count_mod = (s.Length - 3) / 2;

            checksum = 0;

            int pos = 2;
            for (int i = 1; i <= count_mod; ++i)
            {

                // Reading starts at pos - 1, so pairs come from indices 1-2, 3-4 and on, stopping
                // before the final pair.
                checksum += HexStrToInt(s.Substring(pos - 1, 2));
                pos += 2;
            }
            // Two's complement of the byte sum: for ':00000001FF' the pairs sum to 1, giving 255,
            // which matches FF; a sum divisible by 256 gives 256, folded to 0.
            checksum = 256 - (checksum % 256);
            if (checksum == 256)
            {
                checksum = 0;
            }

            int received_checksum;

            received_checksum = ValidateHexFile.HexStrToInt(s.Substring(s.Length - 2));

            if (checksum == received_checksum)
            {
                valid_record = true;
            }
            else
            {
                valid_record = false;
            }

            if (!valid_record)
            {
                debug_file_problem = 10;
            }

            return valid_record;
        }

        public static int AsciiNibbleToInt(char ascii_nibble)
        {

            int x;
            //assume good input;    
            if (ascii_nibble >= '0' && ascii_nibble <= '9')
            {
                x = ascii_nibble - '0';
            }
            else
            {
                // Any non-digit lands here, so lowercase 'a' yields 42 rather than 10.
                x = 10 + (ascii_nibble - 'A');
            }
            return x;
        }

        public static int HexStrToInt(string s)
        {

            int n = 0;

            int i;
            for (i = 0; i < s.Length; ++i)
            {

                // Most significant digit first: "1F" gives 1 * 16 + 15 = 31; empty input gives 0.
                n = n * 16;

                n += AsciiNibbleToInt(s[i]);
            }

            return n;
        }

    }
}
