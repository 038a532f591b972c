/*
 * Works the application's modal dialogs as a user would, against one started session shared
 * through the "Application" collection. Each test calls Answer before the method that opens a
 * dialog, because that method blocks until the dialog closes. The timer then fills controls found
 * by name, presses buttons, and the test checks the application's state. Two tests also check
 * effects outside the process: the server's error log and a PDF written by a print queue, read
 * back with pdftotext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Xunit;

namespace Leap.Timesheet.Tests
{
	/// <summary>
	/// The collection shares one DialogSession with every test here, and xUnit runs the tests of
	/// one collection one at a time.
	/// </summary>
	[Collection("Application")]
	public class DialogTests
	{
		private readonly DialogSession _session;

		public DialogTests(DialogSession session)
		{
			_session = session;
		}

		private static ObjectModel.Application App
		{
			get { return ObjectModel.Application.Instance; }
		}

		/// <summary>
		/// Answers the next dialog the calling thread opens, as a user would, from a timer that
		/// ticks inside the dialog's message loop.
		/// </summary>
		private static void Answer(Action<Form> answer)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				// Ticks that come before the dialog is showing find no form and return, so the
				// timer keeps polling.
				Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
				if (form == null) return;
				// The timer is disposed before answering, so the answer runs only once even if it
				// opens a further message loop.
				timer.Dispose();
				answer(form);
			};
			// The timer is created on the test thread and ticks from inside the dialog's modal
			// loop, since the call that opens the dialog blocks that thread.
			timer.Start();
		}

		private static T Get<T>(Form form, string name) where T : System.Windows.Forms.Control
		{
			// The search goes into nested containers, and Single throws if the name is missing or
			// used twice.
			return (T)form.Controls.Find(name, true).Single();
		}

		private static void Press(Form form, string name)
		{
			Get<System.Windows.Forms.Button>(form, name).PerformClick();
		}

		private static string PdfText(string pdf)
		{
			// With "-" as its output, pdftotext writes the text to standard output. The path is
			// quoted so that spaces in it survive.
			var info = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process process = Process.Start(info))
				return process.StandardOutput.ReadToEnd();
		}

		[Fact]
		public void DateRangePickedInTheDialogBecomesTheFilter()
		{
			Answer(f =>
			{
				Get<DateTimePicker>(f, "startDate").Value = new DateTime(2026, 3, 2);
				Get<DateTimePicker>(f, "endDate").Value = new DateTime(2026, 3, 6);
				Press(f, "okButton");
			});
			App.CustomDateRangeClick();
			Assert.Equal(new DateTime(2026, 3, 2), App.DateFilter.Lower);
			// Only the date of Upper is compared, so any time of day it carries does not fail the
			// test.
			Assert.Equal(new DateTime(2026, 3, 6), App.DateFilter.Upper.Date);
		}

		[Fact]
		public void AutoTextAddedInTheDialogExpandsWhileTyping()
		{
			Answer(f =>
			{
				Get<TextBox>(f, "keyText").Text = "atc";
				Get<TextBox>(f, "valueText").Text = "attendance on client";
				Press(f, "setButton");
				Press(f, "okButton");
			});
			App.OptionsProvider.EditAutoText();

			var box = new TextBox();
			// The text box is never shown; the component follows it because it is set as
			// TextComponent.
			var component = new AutoTextComponent(App.AutoTextCollection) { TextComponent = box };
			box.AppendText("Phone atc");
			// The key expands once the space after it is typed, and the space is kept.
			box.AppendText(" ");
			Assert.Equal("Phone attendance on client ", box.Text);
		}

		[Fact]
		public void MatterFoundByPartOfItsName()
		{
			// A description longer than five characters gives Substring(1, 4) an inner part rather
			// than a prefix.
			Matter target = App.Matters.ToList().First(m => m.IsActive && m.ShortDescription.Length > 5);
			string part = target.ShortDescription.Substring(1, 4);
			Answer(f =>
			{
				ListView list = Get<ListView>(f, "resultList");
				list.SelectedItems.Clear();
				// Each item's Tag holds the matter, so the target is picked by reference.
				list.Items.Cast<ListViewItem>().First(i => i.Tag == target).Selected = true;
				Press(f, "okButton");
			});
			Assert.Same(target, App.FindProvider.FindMatter(part));
		}

		[Fact]
		public void ColumnHiddenThroughFormatColumnsLeavesTheGrid()
		{
			// This precondition makes the later DoesNotContain meaningful.
			Assert.Contains("Comment", App.Columns.VisibleColumns);
			Answer(f =>
			{
				ListBox visible = Get<ListBox>(f, "visibleList");
				visible.SelectedItem = visible.Items.Cast<object>().Single(i => i.ToString() == "Comment");
				Press(f, "hideButton");
				Press(f, "okButton");
			});
			App.OptionsProvider.EditColumns();
			Assert.DoesNotContain("Comment", App.Columns.VisibleColumns);
		}

		[Fact]
		public void PreferenceChangedInOptionsIsSavedAndReadBack()
		{
			// Flipping the current value makes the assert prove a change, whatever the starting
			// setting.
			bool useLastMatter = !App.UserSettings.UseLastMatter;
			Answer(f =>
			{
				Get<CheckBox>(f, "UseLastMatter").Checked = useLastMatter;
				Get<NumericUpDown>(f, "CacheDays").Value = 12;
				Press(f, "okButton");
			});
			App.OptionsProvider.EditUserPreferences();
			// Reading through the configuration provider checks what was stored, not only what is
			// held in memory.
			UserSettings stored = App.ConfigurationProvider.LoadUserSettings();
			Assert.Equal(useLastMatter, stored.UseLastMatter);
			Assert.Equal(12, stored.CacheDays);
		}

		[Fact]
		public void ErrorReportSentFromTheDialogReachesTheErrorLog()
		{
			// The Guid makes the message unique, so an older report in the log cannot satisfy the
			// assert.
			string message = "Dialog error report " + Guid.NewGuid();
			Answer(f => Press(f, "okButton"));
			App.ErrorProvider.SendErrorReport(message);
			using (var client = new WebClient())
				Assert.Contains(message, client.UploadString(_session.Environment.Address + "/errorlog/ListErrors", "<Call Method=\"ListErrors\" />"));
		}

		[Fact]
		public void TwoTimeEntriesPrintAsMemoToThePdfPrinter()
		{
			var first = (TimeEntry)App.AddTimeEntry(AddRowMethod.Default);
			first.Description = "Perused the lease";
			var second = (TimeEntry)App.AddTimeEntry(AddRowMethod.Default);
			second.Description = "Telephoned the agent";
			// Replacing this callback makes the Selected print take both entries without a
			// selection in the grid.
			App.ViewGrid.NotifyGetSelectedTimeEntries = () => new List<IRow> { first, second };
			string folder = Path.Combine("/var/spool/cups-pdf", Environment.UserName);
			// Starting one second early allows for coarse file timestamps, so a PDF written right
			// away still counts as new.
			DateTime start = DateTime.Now.AddSeconds(-1);

			App.PrintTimeEntries(PrintStyle.MemoStyle, PrintSelection.Selected, new PrinterSettings());

			string text = string.Empty;
			// Polls every 500 ms for up to 60 tries (about 30 seconds), reading only PDFs written
			// since start, until the second description appears.
			for (int i = 0; i < 60 && !text.Contains("Telephoned the agent"); i++, Thread.Sleep(500))
				foreach (string pdf in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf") : new string[0])
					if (File.GetLastWriteTime(pdf) >= start)
						text = PdfText(pdf);
			Assert.Contains("Perused the lease", text);
			Assert.Contains("Telephoned the agent", text);
		}
	}
}
