/*
 * Holds one table for the post-run report whose rows pair a plate's drawing with its plate text;
 * the constructor registers the table, and rows are added through the table's add method.
 */
using System.Data;
using System.Drawing;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The plates of a run with their drawing, for the post-run report.
	/// </summary>
	public class SkippedReactionPlates : DataSet
	{
		public SkippedReactionPlates()
		{
			Tables.Add(SkippedReactionPlatesTbl);
		}

		public SkippedReactionPlatesTblDataTable SkippedReactionPlatesTbl { get; } = new SkippedReactionPlatesTblDataTable();

		public class SkippedReactionPlatesTblDataTable : ReportTable
		{
			public SkippedReactionPlatesTblDataTable() : base("SkippedReactionPlatesTbl")
			{
				// The base constructor gets no column names, so the columns are added here: the
				// image column needs a non-text type, and Rows.Add fills them by position, image
				// first.
				Columns.Add("PlateImage", typeof(Image));
				Columns.Add("Plate");
			}

			public void AddSkippedReactionPlatesTblRow(Image plateImage, string plate)
			{
				Rows.Add(plateImage, plate);
			}
		}
	}
}
