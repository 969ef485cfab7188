/*
 * Picks the communicator the command layer talks to. The two USB communicators are created once in
 * the static constructor and shared by every factory instance. Callers asking for the same USB
 * type therefore get the same object, including its open state and event subscribers. An RS232
 * communicator is built fresh on each request for the given port name.
 */
using System;
using DeviceCommunicator.DeviceSeggerUSB;
using DeviceCommunicator.DeviceFtdiUSB;
using DeviceCommunicator.DeviceRS232;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;
using DeviceCommunicator.AbstractDeviceCommnunicator;

namespace DeviceCommunicator.DeviceFactory
{
    /// <summary>
    /// One instance is required by the command layer.
    /// </summary>
    public class FactoryDeviceCommunicator : AbstractFlasherCommunicator
    {
        private static IDeviceCommunicator seggerUSB;
        private static IDeviceCommunicator ftdiUsb;

        /// <summary>
        /// Create the singleton instances for the static constructor.
        /// </summary>
        static FactoryDeviceCommunicator()
        {
            seggerUSB = new DeviceSeggerUsb();
            ftdiUsb = new DeviceFtdiUsb();
        }

        /// <summary>
        /// Probes in a fixed priority: the first USB type whose Present is true wins, and RS232 is
        /// the fallback even when no serial port exists.
        /// </summary>
        public DeviceTypes GetAutoDeviceType()
        {
            if(seggerUSB.Present)
            {
                return DeviceTypes.USB_Segger;
            }
            else if(ftdiUsb.Present)
            {
                return DeviceTypes.USB_FTDI;
            }
            else
            {
                return DeviceTypes.RS232;
            }
        }

        public override IDeviceCommunicator GetDeviceType
            (string Rs232PortName = "",
             DeviceTypes Type = DeviceTypes.Auto)
        {
            if(Type == DeviceTypes.Auto)
            {
                Type = GetAutoDeviceType();
            }

            switch(Type)
            {
                case DeviceTypes.USB_Segger:
                    return seggerUSB;
                case DeviceTypes.USB_FTDI:
                    return ftdiUsb;
                default:
                    // Covers RS232 and any other value; the port name matters only here, e.g.
                    // ("COM3", Auto) with only the FTDI device present yields the shared FTDI
                    // instance.
                    return new DeviceRs232(Rs232PortName);
            }
        }
    }
}
