using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The reagent wells of the pre-run report, each followed by its alternative wells.
	/// </summary>
	public class Reagents : DataSet
	{
		public Reagents()
		{
			Tables.Add(ReagentsTbl);
		}

		public ReagentsTblDataTable ReagentsTbl { get; } = new ReagentsTblDataTable();

		public class ReagentsTblDataTable : ReportTable
		{
			public ReagentsTblDataTable() : base("ReagentsTbl", "Well", "Content", "UsedBy")
			{
			}

			public void AddReagentsTblRow(string well, string content, string usedBy)
			{
				Rows.Add(well, content, usedBy);
			}
		}
	}
}
