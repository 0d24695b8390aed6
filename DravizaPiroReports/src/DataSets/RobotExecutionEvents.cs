/*
 * Holds the run events for the post-run report: one ReportTable with type, data and time columns,
 * all text, registered by the constructor. AddRobotExecutionEventsTblRow appends one event per
 * call.
 */
using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The events of a run, for the post-run report.
	/// </summary>
	public class RobotExecutionEvents : DataSet
	{
		public RobotExecutionEvents()
		{
			Tables.Add(RobotExecutionEventsTbl);
		}

		public RobotExecutionEventsTblDataTable RobotExecutionEventsTbl { get; } = new RobotExecutionEventsTblDataTable();

		public class RobotExecutionEventsTblDataTable : ReportTable
		{
			public RobotExecutionEventsTblDataTable() : base("RobotExecutionEventsTbl", "EventType", "EventData", "EventTime")
			{
			}

			public void AddRobotExecutionEventsTblRow(string eventType, string eventData, string eventTime)
			{
				Rows.Add(eventType, eventData, eventTime);
			}
		}
	}
}
