using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The robot commands of the pre-run report, in the order they run.
	/// </summary>
	public class TransportCommands : DataSet
	{
		public TransportCommands()
		{
			Tables.Add(TransportCommandsTbl);
		}

		public TransportCommandsTblDataTable TransportCommandsTbl { get; } = new TransportCommandsTblDataTable();

		public class TransportCommandsTblDataTable : ReportTable
		{
			public TransportCommandsTblDataTable() : base("TransportCommandsTbl", "CommandType", "CommandData")
			{
			}

			public void AddTransportCommandsTblRow(string commandType, string commandData)
			{
				Rows.Add(commandType, commandData);
			}
		}
	}
}
