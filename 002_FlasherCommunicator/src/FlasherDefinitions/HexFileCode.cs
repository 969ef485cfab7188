/*
 * Outcome of opening or checking a hex file: 0 means not opened, 1 opened without error, the rest
 * name failures.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public enum HexFileCode
    {
        hex_file_NOT_OPEN = 0,
        hex_file_OPEN_OK,
        hex_file_INVALID_IDENTIFIER,
        hex_file_EXTENDED_ADDRESS_OUT_OF_RANGE,
        hex_file_INVALID_PROCESSOR,
        hex_file_INVALID_FILE,
        hex_file_CHECKSUM_ERROR,
        hex_file_EOF_NOT_FOUND,
    }
}
