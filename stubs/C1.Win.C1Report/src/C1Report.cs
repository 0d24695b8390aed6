// Stands in for ComponentOne's C1.Win.C1Report.C1Report (not served): a report read from a definition
// file, rendered as plain text lines.
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Xml;

namespace C1.Win.C1Report
{
	/// <summary>
	/// A report of a definition file of the form
	/// &lt;Reports&gt;&lt;Report Name="..."&gt;&lt;Field Name="..." Text="..." Calculated="true"/&gt;...&lt;/Report&gt;&lt;/Reports&gt;.
	/// A field shows its text, the report given as its sub-report, or, when calculated, the column its
	/// text names, once for each row of the recordset.
	/// </summary>
	public class C1Report : Component
	{
		private readonly FieldCollection _fields = new FieldCollection();
		private readonly DataSource _dataSource = new DataSource();

		public FieldCollection Fields
		{
			get { return _fields; }
		}

		public DataSource DataSource
		{
			get { return _dataSource; }
		}

		/// <summary>
		/// Prints what the report renders, as many lines as fit on each page.
		/// </summary>
		public PrintDocument Document
		{
			get
			{
				var lines = new Queue<string>(Render());
				var document = new PrintDocument();
				document.PrintPage += (sender, e) =>
				{
					using (var font = new Font(FontFamily.GenericSansSerif, 9))
					{
						float y = e.MarginBounds.Top;
						while (lines.Count > 0 && y + font.GetHeight(e.Graphics) <= e.MarginBounds.Bottom)
						{
							e.Graphics.DrawString(lines.Dequeue(), font, Brushes.Black, e.MarginBounds.Left, y);
							y += font.GetHeight(e.Graphics);
						}
					}
					e.HasMorePages = lines.Count > 0;
				};
				return document;
			}
		}

		/// <summary>
		/// Reads the fields of the named report; throws when the document holds no such report.
		/// </summary>
		public void Load(XmlDocument document, string reportName)
		{
			XmlElement report = (XmlElement)document.SelectSingleNode("/Reports/Report[@Name='" + reportName + "']");
			if (report == null)
			{
				throw new XmlException("Report '" + reportName + "' not found in the report definition.");
			}
			_fields.Clear();
			foreach (XmlElement field in report.SelectNodes("Field"))
			{
				_fields.Add(new Field(field.GetAttribute("Name"), field.GetAttribute("Text"), field.GetAttribute("Calculated") == "true"));
			}
		}

		/// <summary>
		/// Writes the rendered lines to the file, as UTF-8 text whatever the format asked for; lines end
		/// with "\n" as the lines within a field's text do.
		/// </summary>
		public void RenderToFile(string fileName, FileFormatEnum format)
		{
			File.WriteAllText(fileName, string.Join("\n", Render()) + "\n");
		}

		/// <summary>
		/// The visible fields in their order (a sub-report in its place), then one line per row
		/// of the recordset holding the calculated fields' columns.
		/// </summary>
		private List<string> Render()
		{
			var lines = new List<string>();
			var columns = new List<string>();
			foreach (Field field in _fields)
			{
				if (!field.Visible)
					continue;
				if (field.Subreport != null)
					lines.AddRange(field.Subreport.Render());
				else if (field.Calculated)
					columns.Add(field.Text);
				else if (!string.IsNullOrEmpty(field.Text))
					lines.Add(field.Text);
			}
			if (columns.Count > 0 && _dataSource.Recordset != null)
			{
				foreach (DataRow row in _dataSource.Recordset.Rows)
				{
					lines.Add(string.Join(" | ", columns.ConvertAll(column => row[column].ToString())));
				}
			}
			return lines;
		}
	}
}
