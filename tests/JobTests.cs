/*
 * Runs whole exports through Program's helpers. Each clicks a table's menu item, fills the options
 * dialog on the window's thread, then reads the message box that follows and the written file. All
 * tests share one running window and server through the "Program" collection, so a test that
 * leaves an export open blocks the next one.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Xunit;

namespace GarsaVan.DataScripter.Tests
{
	[Collection("Program")]
	public sealed class JobTests
	{
		[Fact]
		public void MenuItemIsAddedOnceToTableNodesOnly()
		{
			// Selecting types, then numbers, then types again must still give one separator and
			// one item, so a repeated selection adds nothing; the database node "test" gets no
			// item at all.
			Program.Select(Program.Node("types"));
			Program.Select(Program.Node("numbers"));
			MenuItem[] items=Program.Select(Program.Node("types"));

			Assert.Equal(new[] { "-", "Script data to file..." }, items.Select(i => i.Text));
			Assert.Empty(Program.Select(Program.Node("test")));
		}

		[Fact]
		public void ExportWritesEachRowAsAnInsert()
		{
			string filename=Program.Export("types", op =>
			{
				op.cbCoding.SelectedItem=CodingFile.Unicode;
				// A GO after every 2 rows puts the only GO after the second INSERT in the expected
				// text.
				op.nuDelimitEach.Value=2;
				op.AcceptButton.PerformClick();
			});

			// The file is whole once the export says so.
			Assert.StartsWith("Scripting complete\r\nExecution time ", Program.AcceptMessage());
			// The rowversion column ver is left out of the column list and values.
			string insert="INSERT INTO [dbo].[types] ([id], [flag], [created], [code], [data], [price], [ratio], [name], [big], [starts], [changed]) VALUES (";
			string expected="SET NOCOUNT ON\r\n\r\n"
				+insert+"1, 1, '20240102 13:05:00.250', '6F9619FF-8B86-D011-B42D-00C04FC964FF', 0x0A0B, 12.50, 0.25, N'O''Brien', 5000000000, '13:05:00.2500000', '2024-01-02 13:05:00.2500000 +02:00')\r\n"
				+insert+"2, 0, '20240103', NULL, NULL, NULL, 0.30000000000000004, N'a'+CHAR(0)+'b', NULL, NULL, NULL)\r\nGO\r\n\r\n"
				+insert+"3, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL)\r\n";
			// The file must start with the UTF-16 little-endian preamble followed by the text in
			// that encoding.
			Assert.Equal(Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(expected)), File.ReadAllBytes(filename));
		}

		[Fact]
		public void TrialStopsAfter500RowsWithTheNotice()
		{
			// The numbers table holds 501 rows, so the 500-row limit is reached with one row left
			// out.
			string filename=Program.Export("numbers", op => op.AcceptButton.PerformClick());

			// Passing true waits for the export to end before the box is accepted.
			Assert.Equal("The trial version scripts the first 500 rows. The full version: http://localhost/data-scripter", Program.AcceptMessage(true));
			// Rows 1 to 500, in the order they were read.
			MatchCollection rows=Regex.Matches(Program.Written(filename), @"^INSERT INTO .* VALUES \((\d+)\)", RegexOptions.Multiline);
			Assert.Equal(Enumerable.Range(1, 500), rows.Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)));
		}

		[Fact]
		public void EmptyTableWritesNothing()
		{
			string filename=Program.Export("empty", op => op.AcceptButton.PerformClick());

			Assert.Equal("The table is empty", Program.AcceptMessage());
			// An empty table ends the export before any file is created.
			Assert.False(File.Exists(filename));
		}

		[Fact]
		public void QueryThatFailsItsCheckReachesTheHost()
		{
			string filename=Program.Export("types", op =>
			{
				op.tbSql.Text="SELECT * FROM missing";
				op.AcceptButton.PerformClick();
			});

			// The server's own error text reaches the message box unchanged.
			Assert.Contains("no such table: missing", Program.AcceptMessage());
			Assert.False(File.Exists(filename));
		}

		[Fact]
		public void OptionsDialogEndsTheExportOnCancelOrAnEncodingNotHere()
		{
			string cancelled=Program.Export("types", op => op.CancelButton.PerformClick());
			string oem=Program.Export("types", op =>
			{
				op.cbCoding.SelectedItem=CodingFile.Oem;
				op.AcceptButton.PerformClick();
			});

			Assert.Equal("EXCEPTION\r\n\r\nOEM codepage is not supported here", Program.AcceptMessage());
			// Neither a cancelled dialog nor a refused encoding creates the file.
			Assert.False(File.Exists(cancelled) || File.Exists(oem));
		}

		[Fact]
		public void SecondExportIsRefusedWhileOneRuns()
		{
			// The options dialog is left open, so the first export is still running when the
			// second click comes.
			Program.Export("types", op => { });
			Program.Click("numbers");

			Assert.Equal("Can't begin new scripting process until previous one is finished", Program.AcceptMessage());
			// Cancels the first export's dialog, which is still waiting, so later tests can begin
			// their own.
			Program.Accept(Program.Await<OptionsForm>(), true);
		}

		[Fact]
		public void CodePagesAndSiteComeFromTheHost()
		{
			MenuItem codepages=Program.Explorer.Menu.MenuItems.Cast<MenuItem>().First(i => i.Text=="Code pages");
			// BeginInvoke keeps the modal message box on the window's thread from blocking the
			// test's thread.
			Program.Explorer.BeginInvoke(new System.Action(codepages.PerformClick));

			Assert.Equal("ANSI code page "+Encoding.Default.CodePage+"\r\nOEM code page OEM codepage is not supported here", Program.AcceptMessage());
			Assert.Equal("http://localhost/data-scripter", ScriptUtilities.LINK);
		}
	}
}
