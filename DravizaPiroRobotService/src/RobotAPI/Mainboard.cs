using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.DeviceObjects;

namespace Draviza.Piro.RobotService.RobotAPI
{
    /// <summary>
    /// The robot's mainboard: identity, calibration and job state. Jobs are sent to it.
    /// </summary>
    public class Mainboard : DeviceObject
    {
        public const int Id = 1, SerialNumber = 1, DeviceType = 2, FirmwareRevision = 3, CalibrationPosition = 4,
            UpperZPosition = 5, KeepAlive = 6, CurrentJobId = 7, CurrentJobState = 8;

        public Mainboard()
            : base(Id, DeviceDataType.Tp_string, DeviceDataType.Tp_uint8, DeviceDataType.Tp_string, DeviceDataType.Tp_int32,
                DeviceDataType.Tp_int32, DeviceDataType.Tp_bool, DeviceDataType.Tp_uint16, DeviceDataType.Tp_uint8)
        {
        }
    }
}
