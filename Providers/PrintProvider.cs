/*
 * Prints time entries or cost recoveries in memo style: each row becomes a block of header and
 * value lines, with a gray rule between blocks. Rows and fields are turned into text before
 * printing starts. The PrintPage handler then lays them out page by page, keeping its place in the
 * block and line counters between pages. Values are read by reflection through each column's
 * property name and format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Memo style printing: one block per row, one line per given field with the column's header
    /// and the value as the grid shows it, printed on the printer of the given settings.
    /// </summary>
    public class PrintProvider : ObjectModel.PrintProvider
    {
        public override void PrintMemoStyle(List<TimeEntry> timeEntries, PrinterSettings settings, IList<string> fields)
        {
            // Fields are looked up in the time entry grid's columns; the cost recovery overload
            // uses the cost recovery columns.
            Print("Time Entries", timeEntries.Cast<object>(), ObjectModel.Application.Instance.Columns, settings, fields);
        }

        public override void PrintMemoStyle(List<CostRecovery> costRecoveries, PrinterSettings settings, IList<string> fields)
        {
            Print("Cost Recoveries", costRecoveries.Cast<object>(), ObjectModel.Application.Instance.CostRecoveryColumns, settings, fields);
        }

        private static void Print(string title, IEnumerable<object> rows, Columns columns, PrinterSettings settings, IList<string> fields)
        {
            // Null rows are skipped. A block is empty, and dropped, only when no fields are given;
            // then just the title is printed.
            List<List<KeyValuePair<string, string>>> blocks = rows.Where(r => r != null)
                .Select(r => fields.Select(f => Field(columns.FindByName(f), f, r)).ToList())
                .Where(b => b.Count > 0).ToList();

            using (var document = new PrintDocument { DocumentName = title, PrinterSettings = settings })
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            using (var bold = new Font(font, FontStyle.Bold))
            {
                // Declared outside the handler so that the next page resumes at the same block and
                // line.
                int block = 0, line = 0;
                document.PrintPage += (s, e) =>
                {
                    Graphics g = e.Graphics;
                    RectangleF area = e.MarginBounds;
                    // Headers take a quarter of the printable width, and values wrap in the
                    // remaining three quarters.
                    float y = area.Top, headerWidth = area.Width / 4, lineHeight = font.GetHeight(g);
                    // The title and a blank line appear only on the first page, before anything
                    // else has been printed.
                    if (block == 0 && line == 0)
                    {
                        g.DrawString(title, bold, Brushes.Black, area.Left, y);
                        y += 2 * lineHeight;
                    }
                    while (block < blocks.Count)
                    {
                        KeyValuePair<string, string> field = blocks[block][line];
                        // A value is measured wrapped to the value column and is never shorter
                        // than one line.
                        float height = Math.Max(g.MeasureString(field.Value, font, (int)(area.Width - headerWidth)).Height, lineHeight);
                        // A field that does not fit ends the page, e.g. with the bottom at 1000, a
                        // field of height 40 at y 980 waits for the next page. The y > area.Top
                        // test still prints a field taller than a whole page at the top of a page,
                        // so the printout always ends.
                        if (y + height > area.Bottom && y > area.Top)
                        {
                            e.HasMorePages = true;
                            return;
                        }
                        g.DrawString(field.Key, bold, Brushes.Black, area.Left, y);
                        g.DrawString(field.Value, font, Brushes.Black, new RectangleF(area.Left + headerWidth, y, area.Width - headerWidth, area.Bottom - y));
                        y += height;
                        // After a block's last field the counters move to the next block. A gray
                        // line is drawn half a line below, followed by one line of space.
                        if (++line == blocks[block].Count)
                        {
                            line = 0;
                            block++;
                            g.DrawLine(Pens.Gray, area.Left, y + lineHeight / 2, area.Right, y + lineHeight / 2);
                            y += lineHeight;
                        }
                    }
                    e.HasMorePages = false;
                };
                document.Print();
            }
        }

        /// <summary>
        /// The header and the formatted value of one field of a row, read through the column's
        /// property and format; a field without a column prints its key and no value.
        /// </summary>
        private static KeyValuePair<string, string> Field(Column column, string key, object row)
        {
            if (column == null)
                return new KeyValuePair<string, string>(key, string.Empty);

            // A missing property or a null value gives an empty value text.
            PropertyInfo property = row.GetType().GetProperty(column.PropertyName);
            object value = property == null ? null : property.GetValue(row, null);
            string text = value == null ? string.Empty : value.ToString();
            var formattable = value as IFormattable;
            // The column's format applies only to values that implement IFormattable, using the
            // current culture. A format the value rejects leaves the plain ToString text.
            if (formattable != null && column.HasFormatting)
            {
                try
                {
                    text = formattable.ToString(column.Format, null);
                }
                catch (FormatException)
                {
                }
            }
            return new KeyValuePair<string, string>(column.HeaderText, text);
        }
    }
}
