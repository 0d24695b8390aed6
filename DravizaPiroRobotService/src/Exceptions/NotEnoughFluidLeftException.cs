using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;

namespace Draviza.Piro.RobotService
{
    /// <summary>
    /// Level sensing found too little fluid in the well.
    /// </summary>
    public class NotEnoughFluidLeftException : RobotErrorNotificationException
    {
        public NotEnoughFluidLeftException(string message, DeviceErrorCode code) : base(message, code)
        {
        }
    }
}
