using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The diluent wells of the pre-run report; their usage is in DiluentsUsedBy.
	/// </summary>
	public class Diluents : DataSet
	{
		public Diluents()
		{
			Tables.Add(DiluentsTbl);
		}

		public DiluentsTblDataTable DiluentsTbl { get; } = new DiluentsTblDataTable();

		public class DiluentsTblDataTable : ReportTable
		{
			public DiluentsTblDataTable() : base("DiluentsTbl", "Well")
			{
			}

			public void AddDiluentsTblRow(string well)
			{
				Rows.Add(well);
			}
		}
	}
}
