using System;

namespace Draviza.Piro.RobotService.RobotAPI.Exceptions
{
    /// <summary>
    /// An error the device reported (or the run found); DeviceErrorCode carries the device's code.
    /// </summary>
    public class RobotErrorNotificationException : Exception
    {
        public RobotErrorNotificationException(string message, DeviceErrorCode deviceErrorCode = DeviceErrorCode.NoError)
            : base(message)
        {
            DeviceErrorCode = deviceErrorCode;
        }

        public DeviceErrorCode DeviceErrorCode { get; private set; }

        /// <summary>
        /// The exception a device error code stands for.
        /// </summary>
        public static RobotErrorNotificationException Create(DeviceErrorCode code)
        {
            string message = "Device error " + code;
            switch (code)
            {
                case DeviceErrorCode.LevelsensingNoFluidDetected:
                    return new NotEnoughFluidLeftException(message, code);
                case DeviceErrorCode.NoTipFoundAtPosition:
                    return new RobotService.Exceptions.NoTipFoundException(message, code);
                case DeviceErrorCode.TipBlocked:
                    return new RobotService.Exceptions.TipBlockedException(message, code);
                case DeviceErrorCode.XAxisPositionNotReached:
                case DeviceErrorCode.YAxisPositionNotReached:
                case DeviceErrorCode.ZAxisPositionNotReached:
                    return new AxisPositionNotReachedException(message, code);
                default:
                    return new RobotErrorNotificationException(message, code);
            }
        }
    }

    /// <summary>
    /// An axis lost steps and did not reach its target.
    /// </summary>
    public class AxisPositionNotReachedException : RobotErrorNotificationException
    {
        public AxisPositionNotReachedException(string message, DeviceErrorCode code) : base(message, code)
        {
        }
    }
}
