/*
 * Holds the reaction table of the pre-run report: one ReportTable of four text columns, registered
 * by the constructor. In AddReactionsTblRow, belongsTo comes before content, matching the column
 * order.
 */
using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The reaction wells of the pre-run report.
	/// </summary>
	public class Reactions : DataSet
	{
		public Reactions()
		{
			Tables.Add(ReactionsTbl);
		}

		public ReactionsTblDataTable ReactionsTbl { get; } = new ReactionsTblDataTable();

		public class ReactionsTblDataTable : ReportTable
		{
			public ReactionsTblDataTable() : base("ReactionsTbl", "Well", "BelongsTo", "Content", "Composition")
			{
			}

			public void AddReactionsTblRow(string well, string belongsTo, string content, string composition)
			{
				Rows.Add(well, belongsTo, content, composition);
			}
		}
	}
}
