using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The plates on the robot's base plate, for the pre-run report.
	/// </summary>
	public class Plates : DataSet
	{
		public Plates()
		{
			Tables.Add(PlatesTbl);
		}

		public PlatesTblDataTable PlatesTbl { get; } = new PlatesTblDataTable();

		public class PlatesTblDataTable : ReportTable
		{
			public PlatesTblDataTable() : base("PlatesTbl", "Name", "Capacity", "PlateId")
			{
			}

			public void AddPlatesTblRow(string name, string capacity, string plateId)
			{
				Rows.Add(name, capacity, plateId);
			}
		}
	}
}
