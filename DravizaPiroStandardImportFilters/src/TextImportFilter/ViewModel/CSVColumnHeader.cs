using System.Linq.Expressions;
using System.Waf.Applications;
using System.Waf.Foundation;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.StandardImportFilters.TextImportFilter.ViewModel
{
	/// <summary>
	/// CSV Column Header
	/// </summary>
	public class CSVColumnHeader
	{
        #region Attributes

        /// <summary>
        /// Holds the display name and numeric id of one column read from a tab-separated import
        /// file; no other logic is attached.
        /// </summary>
        private string _columnName;
		private int _columnId;

		#endregion

        #region Properties

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <value>The name of the column.</value>
        public string ColumnName
		{
			get { return _columnName; }
			set { _columnName= value; }
		}

		/// <summary>
		/// Gets the column id.
		/// </summary>
		/// <value>The column id.</value>
		public int ColumnId
		{
			get { return _columnId; }
			set { _columnId= value; }
		}
		#endregion
	}
}
