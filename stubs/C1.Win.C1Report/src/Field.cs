// Stands in for ComponentOne's C1.Win.C1Report.Field and FieldCollection (not served).
using System.Collections.ObjectModel;

namespace C1.Win.C1Report
{
	/// <summary>
	/// A field of a report: a text, a column of the recordset (calculated) or a sub-report.
	/// </summary>
	public class Field
	{
		public Field(string name, string text, bool calculated)
		{
			Name = name;
			Text = text;
			Calculated = calculated;
			Visible = true;
		}

		public string Name { get; private set; }
		public string Text { get; set; }
		public bool Calculated { get; private set; }
		public bool Visible { get; set; }
		public C1Report Subreport { get; set; }
	}

	/// <summary>
	/// The fields of a report in their order, found by name.
	/// </summary>
	public class FieldCollection : KeyedCollection<string, Field>
	{
		protected override string GetKeyForItem(Field item)
		{
			return item.Name;
		}
	}
}
