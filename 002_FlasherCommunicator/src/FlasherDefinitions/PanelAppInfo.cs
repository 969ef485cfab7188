/*
 * Separate static store with the same fields as AppInfo, holding one shared copy of panel
 * application details.
 */
namespace FlasherCommunicator.FlasherDefinitions
{
    public static class PanelAppInfo
    {
        public static bool valid;
        public static byte product_code;
        public static byte protocols_support;
        public static byte program_flag_1;
        public static byte program_flag_2;
        public static ushort pcb_no;
        public static byte minor_sw_rev;
        public static byte major_sw_rev;
    };
}
