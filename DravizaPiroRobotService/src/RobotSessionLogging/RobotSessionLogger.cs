using Draviza.Common.Utils;
using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotSessionLogging
{
    /// <summary>
    /// The log of one robot run (a session), written through the logger "RobotSession": a run
    /// creates it, the stop button and the run itself write to it, the end of the run closes it.
    /// </summary>
    public class RobotSessionLogger
    {
        private static RobotSessionLogger _currentSession = new RobotSessionLogger(null);
        private readonly Logger _logger;
        private readonly string _projectName;

        private RobotSessionLogger(string projectName)
        {
            _logger = new Logger(this, "RobotSession");
            _projectName = projectName;
        }

        public static RobotSessionLogger CreateSession(Project project)
        {
            _currentSession = new RobotSessionLogger(project.ProjectLocation);
            _currentSession.LogInfo("Session started.");
            return _currentSession;
        }

        /// <summary>
        /// The current session; outside a run, a session without a project.
        /// </summary>
        public static RobotSessionLogger GetLogger()
        {
            return _currentSession;
        }

        public void LogInfo(string message)
        {
            _logger.Info("[" + _projectName + "] " + message);
        }

        public void End()
        {
            LogInfo("Session ended.");
            _currentSession = new RobotSessionLogger(null);
        }
    }
}
