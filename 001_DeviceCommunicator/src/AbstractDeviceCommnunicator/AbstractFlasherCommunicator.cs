/*
 * Declares the factory contract: return a device communicator for an optional serial port name and
 * a device type.
 */
using System;
using DeviceCommunicator.DeviceInterface;
using DeviceCommunicator.DeviceEnums;

namespace DeviceCommunicator.AbstractDeviceCommnunicator
{
    public abstract class AbstractFlasherCommunicator
    {
        public abstract IDeviceCommunicator GetDeviceType(string Rs232PortName = "",
            DeviceTypes Type = DeviceTypes.Auto);
    }
}
