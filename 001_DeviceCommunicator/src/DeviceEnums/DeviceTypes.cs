namespace DeviceCommunicator.DeviceEnums
{
    /// <summary>
    /// Device type options for the flasher
    /// </summary>
    public enum DeviceTypes
    {
        /// <summary>
        /// With Auto the factory probes Segger USB first, then FTDI, and falls back to RS232.
        /// </summary>
        Auto = 0,
        USB_Segger,
        USB_FTDI,
        RS232,
    }
}
