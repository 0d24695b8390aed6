/*
 * Holds the sample table of the pre-run report: one ReportTable of four text columns, added by the
 * constructor. AddSamplesTblRow takes its values in column order.
 */
using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The sample wells of the pre-run report.
	/// </summary>
	public class Samples : DataSet
	{
		public Samples()
		{
			Tables.Add(SamplesTbl);
		}

		public SamplesTblDataTable SamplesTbl { get; } = new SamplesTblDataTable();

		public class SamplesTblDataTable : ReportTable
		{
			public SamplesTblDataTable() : base("SamplesTbl", "Well", "BelongsTo", "Content", "UsedBy")
			{
			}

			public void AddSamplesTblRow(string well, string belongsTo, string content, string usedBy)
			{
				Rows.Add(well, belongsTo, content, usedBy);
			}
		}
	}
}
