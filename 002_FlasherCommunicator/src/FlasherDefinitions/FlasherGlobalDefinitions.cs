namespace FlasherCommunicator.FlasherDefinitions
{
    /// <summary>
    /// Definitions shared by the commands and the work flows: the ID code and
    /// the hex image read last.
    /// </summary>
    public static class FlasherGlobalDefinitions
    {
        /// <summary>
        /// ID code of a blank device.
        /// </summary>
        public static byte[] TiDArray = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };

        /// <summary>
        /// Processor the image read last is built for.
        /// </summary>
        public static TProcessor Processor;

        /// <summary>
        /// First address of the image read last.
        /// </summary>
        public static uint StartAddress;

        /// <summary>
        /// Last address of the image read last (inclusive).
        /// </summary>
        public static uint EndAddress;

        /// <summary>
        /// Bytes of the image read last, from its start to its end address; 0xFF in gaps.
        /// </summary>
        public static byte[] Image;
    }
}
