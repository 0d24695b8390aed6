using System.Data;

namespace Draviza.Piro.Reports
{
	/// <summary>
	/// A table of a report's DataSet, with text columns of the given names.
	/// </summary>
	public class ReportTable : DataTable
	{
		public ReportTable(string tableName, params string[] columns) : base(tableName)
		{
			foreach (string column in columns)
			{
				Columns.Add(column);
			}
		}
	}
}
