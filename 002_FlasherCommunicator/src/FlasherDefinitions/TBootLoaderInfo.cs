/*
 * Static shared bootloader details, with the same fields as PanelBLInfo but separate storage.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public static class TBootLoaderInfo
    {
        public static int productCode;
        public static int pcbNo;
        public static int pcbRev;
        public static int swVer;
        public static bool isValid;
    }
}
