using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The usage of the diluent wells, in rows of a few lines; CurrentWell names the diluent well of each row.
	/// </summary>
	public class DiluentsUsedBy : DataSet
	{
		public DiluentsUsedBy()
		{
			Tables.Add(DiluentsUsedByTbl);
		}

		public DiluentsUsedByTblDataTable DiluentsUsedByTbl { get; } = new DiluentsUsedByTblDataTable();

		public class DiluentsUsedByTblDataTable : ReportTable
		{
			public DiluentsUsedByTblDataTable() : base("DiluentsUsedByTbl", "Well", "UsedBy", "Content", "CurrentWell")
			{
			}

			public void AddDiluentsUsedByTblRow(string well, string usedBy, string content, string currentWell)
			{
				Rows.Add(well, usedBy, content, currentWell);
			}
		}
	}
}
