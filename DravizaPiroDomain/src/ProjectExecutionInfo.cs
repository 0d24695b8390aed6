using System;

namespace Draviza.Piro.Domain
{
    /// <summary>
    /// What is known about the run of a project on the robot: the robot, pump and software it ran
    /// with and the project settings in force at its start. It is saved with the project and shown
    /// in the post-run report.
    /// </summary>
    [Serializable]
    public class ProjectExecutionInfo
    {
        public bool IsExecuted { get; set; }

        public string User { get; set; }

        public string SoftwareVersion { get; set; }

        public string RobotFirmwareVersion { get; set; }

        public string RobotSerialNumber { get; set; }

        public string PumpSerialNumber { get; set; }

        public bool IsPumpMaximumUsagePeriodExpired { get; set; }

        public bool IsPumpServiceCyclePeriodExpired { get; set; }

        public string ProjectFileName { get; set; }

        /// <summary>
        /// The file the project was created from (e.g. a template), if any.
        /// </summary>
        public string BasedOnProjectName { get; set; }

        public string PlateDatabaseVersion { get; set; }

        public bool IsMultidispensingEnabled { get; set; }

        public bool IsLevelSensingEnabled { get; set; }

        public int LevelSensingEachTimesCount { get; set; }

        public bool IsSkipMissingSamplesEnabled { get; set; }

        public bool IsHepaEnabled { get; set; }

        public bool IsForceTipChangeEnabled { get; set; }

        public string UserRemark { get; set; }

        public bool ShouldShowUserRemarkInReports { get; set; }

        /// <summary>
        /// Copies all values into the target.
        /// </summary>
        public void CopyTo(ProjectExecutionInfo target)
        {
            target.IsExecuted = IsExecuted;
            target.User = User;
            target.SoftwareVersion = SoftwareVersion;
            target.RobotFirmwareVersion = RobotFirmwareVersion;
            target.RobotSerialNumber = RobotSerialNumber;
            target.PumpSerialNumber = PumpSerialNumber;
            target.IsPumpMaximumUsagePeriodExpired = IsPumpMaximumUsagePeriodExpired;
            target.IsPumpServiceCyclePeriodExpired = IsPumpServiceCyclePeriodExpired;
            target.ProjectFileName = ProjectFileName;
            target.BasedOnProjectName = BasedOnProjectName;
            target.PlateDatabaseVersion = PlateDatabaseVersion;
            target.IsMultidispensingEnabled = IsMultidispensingEnabled;
            target.IsLevelSensingEnabled = IsLevelSensingEnabled;
            target.LevelSensingEachTimesCount = LevelSensingEachTimesCount;
            target.IsSkipMissingSamplesEnabled = IsSkipMissingSamplesEnabled;
            target.IsHepaEnabled = IsHepaEnabled;
            target.IsForceTipChangeEnabled = IsForceTipChangeEnabled;
            target.UserRemark = UserRemark;
            target.ShouldShowUserRemarkInReports = ShouldShowUserRemarkInReports;
        }
    }
}
