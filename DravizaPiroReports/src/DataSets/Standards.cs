/*
 * Holds the standards table of the pre-run report: a DataSet with one ReportTable of five text
 * columns. The constructor registers the table, and AddStandardsTblRow appends a row in column
 * order.
 */
using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The standard wells of the pre-run report.
	/// </summary>
	public class Standards : DataSet
	{
		public Standards()
		{
			Tables.Add(StandardsTbl);
		}

		public StandardsTblDataTable StandardsTbl { get; } = new StandardsTblDataTable();

		public class StandardsTblDataTable : ReportTable
		{
			public StandardsTblDataTable() : base("StandardsTbl", "Well", "Content", "BelongsTo", "UsedBy", "Composition")
			{
			}

			public void AddStandardsTblRow(string well, string content, string belongsTo, string usedBy, string composition)
			{
				Rows.Add(well, content, belongsTo, usedBy, composition);
			}
		}
	}
}
