using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using GarsaVan.DataScripter.Example;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

namespace GarsaVan.DataScripter.Tests
{
	/// <summary>
	/// The program as the example joins it: the SQL Server stand-in on a free port with the tests'
	/// data, and the example's window running on a thread of its own.
	/// </summary>
	public sealed class Program : IDisposable
	{
		const string Data=@"
CREATE TABLE types (ver rowversion, id int, flag bit, created datetime, code uniqueidentifier, data varbinary(8),
	price decimal(10, 2), ratio float, name nvarchar(20), big bigint, starts time, changed datetimeoffset);
INSERT INTO types VALUES (x'01', 1, 1, '2024-01-02 13:05:00.250', '6f9619ff-8b86-d011-b42d-00c04fc964ff', x'0a0b',
	12.5, 0.25, 'O''Brien', 5000000000, '13:05:00.250', '2024-01-02 13:05:00.250+02:00');
INSERT INTO types VALUES (x'02', 2, 0, '2024-01-03', NULL, NULL, NULL, 0.30000000000000004, 'a' || char(0) || 'b', NULL, NULL, NULL);
INSERT INTO types (ver, id) VALUES (x'03', 3);
CREATE TABLE numbers (n int);
WITH RECURSIVE s(n) AS (SELECT 1 UNION ALL SELECT n + 1 FROM s WHERE n < 501) INSERT INTO numbers SELECT n FROM s;
CREATE TABLE empty (id int);";

		internal static readonly string Dir=Path.Combine(Path.GetTempPath(), "datascripter-tests-"+Guid.NewGuid().ToString("N"));
		internal static string ConnectionString;
		internal static ObjectExplorerWindow Explorer;
		readonly Process server;

		public Program()
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "data.sql"), Data);
			string root=AppDomain.CurrentDomain.BaseDirectory;
			while(!File.Exists(Path.Combine(root, "stubs", "sql_server.py")))
				root=Path.GetDirectoryName(root);
			ProcessStartInfo start=new ProcessStartInfo("python3", "\""+Path.Combine(root, "stubs", "sql_server.py")+"\" --port 0 --data \""+Dir+"\" --load \"test="+Path.Combine(Dir, "data.sql")+"\"");
			start.UseShellExecute=false;
			start.RedirectStandardOutput=true;
			server=Process.Start(start);
			string port=server.StandardOutput.ReadLine().Split(':').Last();
			// As in SSMS, the server's connection string may name a database of its own.
			ConnectionString="Data Source=127.0.0.1,"+port+";Initial Catalog=master;User ID=test;Password=test";

			ManualResetEvent ready=new ManualResetEvent(false);
			Thread ui=new Thread(delegate()
			{
				Explorer=ExampleHost.Start(new[] { ConnectionString, "test", "dbo.types", "dbo.numbers", "dbo.empty" });
				Explorer.Load+=delegate { ready.Set(); };
				Application.Run(Explorer);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground=true;
			ui.Start();
			ready.WaitOne();
		}

		public void Dispose()
		{
			server.Kill();
			// A form that a failed test left open would keep the test run from ending.
			foreach(Form form in Run(() => Application.OpenForms.Cast<Form>().Reverse().ToArray()))
				form.BeginInvoke(new Action(form.Close));
			Directory.Delete(Dir, true);
		}

		internal static T Run<T>(Func<T> f)
		{
			return (T)Explorer.Invoke(f);
		}

		/// <summary>
		/// The database node, or one of its tables.
		/// </summary>
		internal static ExplorerNode Node(string name)
		{
			return Run(() =>
			{
				TreeNode database=Explorer.Tree.Nodes[0].Nodes[0];
				return (ExplorerNode)(database.Name==name ? database : database.Nodes[name]);
			});
		}

		internal static MenuItem[] Select(ExplorerNode node)
		{
			return Run(() =>
			{
				Explorer.Tree.SelectedNode=node;
				return ((MenuHandler)node.GetService(typeof(IMenuHandler))).GetMenuItems();
			});
		}

		/// <summary>
		/// Clicks a table's menu item as a user would; the click runs on the window's thread.
		/// </summary>
		internal static void Click(string table)
		{
			MenuItem item=Select(Node(table)).Last();
			Explorer.BeginInvoke(new Action(item.PerformClick));
		}

		/// <summary>
		/// The first open form that matches, once it is shown.
		/// </summary>
		internal static T Await<T>(Func<T, bool> match=null) where T : Form
		{
			for(int i=0; i<600; i++)
			{
				Form[] forms;
				try
				{
					forms=Application.OpenForms.Cast<Form>().ToArray();
				}
				catch(InvalidOperationException)
				{
					continue;
				}
				T form=forms.OfType<T>().FirstOrDefault(f => f.Visible && (match==null || match(f)));
				if (form!=null)
					return form;
				Thread.Sleep(50);
			}
			throw new TimeoutException("No "+typeof(T).Name+" was shown");
		}

		/// <summary>
		/// Waits until the window's thread has ended the last export: its forms may still be
		/// closing after they are hidden.
		/// </summary>
		internal static void AwaitExportEnd()
		{
			FieldInfo invoked=typeof(ScriptingPlugin).GetField("invoked", BindingFlags.NonPublic | BindingFlags.Static);
			for(int i=0; i<100 && (bool)invoked.GetValue(null); i++)
				Thread.Sleep(50);
		}

		/// <summary>
		/// Waits for a message box, accepts it and gives its text. A box that the export's own
		/// thread shows is accepted once the window's thread has ended the export, as it has by the
		/// time a user has read it. Mono disables every other window while a box shows, so that the
		/// window's thread could not close the progress window then: it is closed after the box.
		/// </summary>
		internal static string AcceptMessage(bool afterExport=false)
		{
			FieldInfo text=typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			Form box=Await<Form>(f => text.DeclaringType.IsInstanceOfType(f));
			if (afterExport)
				AwaitExportEnd();
			Accept(box);
			foreach(ProgressForm progress in Run(() => Application.OpenForms.OfType<ProgressForm>().ToArray()))
				progress.Invoke(new Action(progress.Close));
			return (string)text.GetValue(box);
		}

		/// <summary>
		/// Presses the form's accept button, or its cancel button, and waits for it to close.
		/// </summary>
		internal static void Accept(Form form, bool cancel=false)
		{
			form.BeginInvoke(new Action((cancel ? form.CancelButton : form.AcceptButton).PerformClick));
			for(int i=0; i<100 && form.Visible; i++)
				Thread.Sleep(50);
		}

		/// <summary>
		/// Clicks the table's menu item, accepts the Save dialog and sets the options dialog to
		/// write to a new file of the tests' own; options may change the rest before it is
		/// accepted, or cancel it.
		/// </summary>
		internal static string Export(string table, Action<OptionsForm> options)
		{
			string filename=Path.Combine(Dir, Guid.NewGuid().ToString("N")+".sql");
			AwaitExportEnd();
			Click(table);
			Accept(Await<Form>(f => f.Text=="Script data to file"));
			OptionsForm op=Await<OptionsForm>();
			op.Invoke(new Action(delegate
			{
				op.tbFileName.Text=filename;
				options(op);
			}));
			return filename;
		}

		/// <summary>
		/// The file's text once the export's thread, which goes on after the trial notice, has
		/// written it.
		/// </summary>
		internal static string Written(string filename)
		{
			string text=null;
			for(int i=0; i<20; i++)
			{
				Thread.Sleep(100);
				string now=File.Exists(filename) ? File.ReadAllText(filename) : null;
				if (now!=null && now==text)
					break;
				text=now;
			}
			return text;
		}
	}

	[CollectionDefinition("Program")]
	public sealed class ProgramCollection : ICollectionFixture<Program>
	{
	}
}
