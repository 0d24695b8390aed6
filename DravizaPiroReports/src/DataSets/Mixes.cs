using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// The mix wells of the pre-run report, each followed by its alternative wells.
	/// </summary>
	public class Mixes : DataSet
	{
		public Mixes()
		{
			Tables.Add(MixesTbl);
		}

		public MixesTblDataTable MixesTbl { get; } = new MixesTblDataTable();

		public class MixesTblDataTable : ReportTable
		{
			public MixesTblDataTable() : base("MixesTbl", "Well", "Content", "Composition", "UsedBy")
			{
			}

			public void AddMixesTblRow(string well, string content, string composition, string usedBy)
			{
				Rows.Add(well, content, composition, usedBy);
			}
		}
	}
}
