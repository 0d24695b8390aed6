// Stands in for ComponentOne's C1.Win.C1Report.DataSource and FileFormatEnum (not served).
using System.Data;

namespace C1.Win.C1Report
{
	/// <summary>
	/// The data a report renders one line per row of.
	/// </summary>
	public class DataSource
	{
		public DataTable Recordset { get; set; }
	}

	/// <summary>
	/// The file formats a report renders to.
	/// </summary>
	public enum FileFormatEnum
	{
		PDFEmbedFonts
	}
}
