/*
 * Holds the normalization table of the pre-run report: a DataSet with one ReportTable of five text
 * columns. The constructor adds the table to the set, and AddNormalizationsTblRow appends one row,
 * its values in column order.
 */
using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The normalization wells of the pre-run report.
	/// </summary>
	public class Normalizations : DataSet
	{
		public Normalizations()
		{
			Tables.Add(NormalizationsTbl);
		}

		public NormalizationsTblDataTable NormalizationsTbl { get; } = new NormalizationsTblDataTable();

		public class NormalizationsTblDataTable : ReportTable
		{
			public NormalizationsTblDataTable() : base("NormalizationsTbl", "Well", "Content", "BelongsTo", "UsedBy", "Composition")
			{
			}

			public void AddNormalizationsTblRow(string well, string content, string belongsTo, string usedBy, string composition)
			{
				Rows.Add(well, content, belongsTo, usedBy, composition);
			}
		}
	}
}
