using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.RobotService.Communication;

namespace Draviza.Piro.RobotService.DeviceObjects
{
    /// <summary>
    /// A part of the device (pump, axes, lid ...) with the parameters it can be asked for; the
    /// object and parameter ids are the numbers sent on the wire.
    /// </summary>
    public class DeviceObject
    {
        public DeviceObject(int objectId, params DeviceParameter[] parameters)
        {
            ObjectId = objectId;
            Parameters = parameters;
        }

        /// <summary>
        /// Parameters numbered 1, 2, ... in the order of their types.
        /// </summary>
        public DeviceObject(int objectId, params DeviceDataType[] parameterTypes)
            : this(objectId, parameterTypes.Select((type, i) => new DeviceParameter(i + 1, type)).ToArray())
        {
        }

        public int ObjectId { get; private set; }

        public IList<DeviceParameter> Parameters { get; private set; }

        public DeviceParameter GetParameter(int parameterId)
        {
            return Parameters.FirstOrDefault(p => p.ParameterId == parameterId);
        }
    }

    /// <summary>
    /// A parameter of a device object and the type of its data on the wire.
    /// </summary>
    public class DeviceParameter
    {
        public DeviceParameter(int parameterId, DeviceDataType dataType)
        {
            ParameterId = parameterId;
            DataType = dataType;
        }

        public int ParameterId { get; private set; }

        public DeviceDataType DataType { get; private set; }
    }

    /// <summary>
    /// The three axes of the arm; positions in device steps.
    /// </summary>
    public class RobotAxes : DeviceObject
    {
        public const int Id = 2, X = 1, Y = 2, Z = 3;

        public RobotAxes()
            : base(Id, DeviceDataType.Tp_int32, DeviceDataType.Tp_int32, DeviceDataType.Tp_int32)
        {
        }
    }

    /// <summary>
    /// The pipetting pump and the data in its memory (dates as yyyyMMdd).
    /// </summary>
    public class RobotPump : DeviceObject
    {
        public const int Id = 3, Volume = 1, SerialNumber = 2, Resolution = 3, CalibrationDate = 4, ServiceCycle = 5,
            FirstUsageDate = 6, MaxUsageTime = 7, MemoryVersion = 8, PumpType = 9, Generation = 10, MotorType = 11,
            ShaftInclination = 12, AxesOffsets = 13, ReferencePositions = 14, CorrectionValuesForArea = 15,
            CorrectionValuesForVolume = 16, WarmupSupported = 17;

        public RobotPump()
            : base(Id, DeviceDataType.Tp_int32, DeviceDataType.Tp_string, DeviceDataType.Tp_int32, DeviceDataType.Tp_int32,
                DeviceDataType.Tp_int32, DeviceDataType.Tp_int32, DeviceDataType.Tp_uint16, DeviceDataType.Tp_uint8,
                DeviceDataType.Tp_uint8, DeviceDataType.Tp_uint8, DeviceDataType.Tp_uint8, DeviceDataType.Tp_uint32,
                DeviceDataType.Tp_int32, DeviceDataType.Tp_uint16, DeviceDataType.Tp_uint16, DeviceDataType.Tp_uint16,
                DeviceDataType.Tp_bool)
        {
        }
    }

    /// <summary>
    /// The tip holder: whether a tip is attached, and the type of the tip.
    /// </summary>
    public class RobotTip : DeviceObject
    {
        public const int Id = 4, Loaded = 1, TipId = 2, ManufacturerId = 3;

        public RobotTip()
            : base(Id, DeviceDataType.Tp_bool, DeviceDataType.Tp_uint8, DeviceDataType.Tp_uint8)
        {
        }
    }

    /// <summary>
    /// The status LEDs, the UV lamp and the HEPA filter fan.
    /// </summary>
    public class RobotLights : DeviceObject
    {
        public const int Id = 5, RedLed = 1, BlueLed = 2, GreenLed = 3, UVLamp = 4, HepaFilter = 5;

        public RobotLights()
            : base(Id, DeviceDataType.Tp_bool, DeviceDataType.Tp_bool, DeviceDataType.Tp_bool, DeviceDataType.Tp_bool,
                DeviceDataType.Tp_bool)
        {
        }
    }

    /// <summary>
    /// The lid; the device notifies IsOpen when the lid is opened or closed.
    /// </summary>
    public class RobotLid : DeviceObject
    {
        public const int Id = 6, IsOpen = 16;

        public RobotLid() : base(Id, new DeviceParameter(IsOpen, DeviceDataType.Tp_bool))
        {
        }
    }
}
