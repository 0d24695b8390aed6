/*
 * Bundles a device error code, an exception and a message into one notification, with a
 * constructor for each combination. When the exception is a RobotErrorNotificationException, its
 * error code is copied. Otherwise DeviceErrorCode keeps its default value, as it also does in the
 * message-only constructor. All properties stay settable after construction.
 */
using System;
using Draviza.Piro.RobotService.RobotAPI.Exceptions;
using Draviza.Piro.RobotService.RobotAPI;

namespace Draviza.Piro.RobotService.RobotExecution
{
    public class RobotErrorNotification
    {
        #region Public Properties

        public DeviceErrorCode DeviceErrorCode { get; set; }

        public Exception Exception { get; set; }

        public string Message { get; set; }

        #endregion

        #region Public Constructors

        public RobotErrorNotification(DeviceErrorCode deviceErrorCode, Exception exception, string message)
        {
            DeviceErrorCode = deviceErrorCode;
            Exception = exception;
            Message = message;
        }

        public RobotErrorNotification(DeviceErrorCode deviceErrorCode)
        {
            this.DeviceErrorCode = deviceErrorCode;
        }

        public RobotErrorNotification(DeviceErrorCode deviceErrorCode, Exception exception)
        {
            Exception = exception;
            DeviceErrorCode = deviceErrorCode;
        }

        /// <summary>
        /// The message is read from the exception, so a null exception throws here even though the
        /// type check lets null through.
        /// </summary>
        public RobotErrorNotification(Exception exception)
        {
            Exception = exception;

            if (exception is RobotErrorNotificationException)
                DeviceErrorCode = (exception as RobotErrorNotificationException).DeviceErrorCode;
            Message = exception.Message;
        }

        /// <summary>
        /// Keeps the given message instead of the exception's own, and accepts a null exception.
        /// </summary>
        public RobotErrorNotification(Exception exception, string message)
        {
            Message = message;
            Exception = exception;

            if (exception is RobotErrorNotificationException)
                DeviceErrorCode = (exception as RobotErrorNotificationException).DeviceErrorCode;
        }

        public RobotErrorNotification(string message)
        {
            Message = message;
        }

        #endregion
    }
}
