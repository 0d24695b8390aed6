/*
 * Holds the dilution table of the pre-run report: a DataSet with one ReportTable of five text
 * columns. The constructor registers the table, and AddDilutionsTblRow appends a row whose values
 * follow the column order.
 */
using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The dilution wells of the pre-run report.
	/// </summary>
	public class Dilutions : DataSet
	{
		public Dilutions()
		{
			Tables.Add(DilutionsTbl);
		}

		public DilutionsTblDataTable DilutionsTbl { get; } = new DilutionsTblDataTable();

		public class DilutionsTblDataTable : ReportTable
		{
			public DilutionsTblDataTable() : base("DilutionsTbl", "Well", "Content", "BelongsTo", "UsedBy", "Composition")
			{
			}

			public void AddDilutionsTblRow(string well, string content, string belongsTo, string usedBy, string composition)
			{
				Rows.Add(well, content, belongsTo, usedBy, composition);
			}
		}
	}
}
