/*
 * Wraps an NLog logger fetched by name at construction; each method forwards one message at a
 * matching level, with Warning mapping to Warn and ErrorException passing the exception with the
 * message.
 */
using System;
using System.Collections;
using NLog;

namespace Draviza.Common.Utils
{
    /// <summary>
    /// Writes the log of one owner through NLog, under the name the owner gives.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// The owner is neither stored nor used; only the name selects the NLog logger.
        /// </summary>
        public Logger(object owner, string name)
        {
            InstanceLogger = LogManager.GetLogger(name);
        }

        public Logger(string name)
            : this(null, name)
        {
        }

        public NLog.Logger InstanceLogger { get; private set; }

        public void Debug(string message)
        {
            InstanceLogger.Debug(message);
        }

        public void Info(string message)
        {
            InstanceLogger.Info(message);
        }

        public void Warning(string message)
        {
            InstanceLogger.Warn(message);
        }

        public void Error(string message)
        {
            InstanceLogger.Error(message);
        }

        public void ErrorException(string message, Exception exception)
        {
            InstanceLogger.Error(exception, message);
        }

        /// <summary>
        /// Writes one log entry per item at the given level, so an empty list writes nothing.
        /// </summary>
        public void LogList(IEnumerable list, LogLevel level)
        {
            foreach (object item in list)
            {
                InstanceLogger.Log(level, item);
            }
        }
    }
}
