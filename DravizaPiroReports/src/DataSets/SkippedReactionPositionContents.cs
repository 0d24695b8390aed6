using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The reaction wells of the plates of a run and their contents, for the post-run report.
	/// </summary>
	public class SkippedReactionPositionContents : DataSet
	{
		public SkippedReactionPositionContents()
		{
			Tables.Add(SkippedReactionPositionContentTbl);
		}

		public SkippedReactionPositionContentTblDataTable SkippedReactionPositionContentTbl { get; } = new SkippedReactionPositionContentTblDataTable();

		public class SkippedReactionPositionContentTblDataTable : ReportTable
		{
			public SkippedReactionPositionContentTblDataTable() : base("SkippedReactionPositionContentTbl", "Position", "Content", "Plate")
			{
			}

			public void AddSkippedReactionPositionContentTblRow(string position, string content, string plate)
			{
				Rows.Add(position, content, plate);
			}
		}
	}
}
