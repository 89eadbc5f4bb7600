// An example of the host side, which can't be had here: it does the host's part for the plug-in and
// no more. The trial flag it hands on is always 1.
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace GarsaVan.DataScripter.Example
{
	public sealed class ExampleHost : IPluginHost
	{
		/// <summary>
		/// Rows per fetch of the export.
		/// </summary>
		internal const int FetchRows=100;

		/// <summary>
		/// The plug-in seen through IScriptingHost. InvokeSDN hands each export back to it.
		/// </summary>
		readonly IScriptingHost scripting;

		public ExampleHost(IScriptingHost scripting)
		{
			this.scripting=scripting;
		}

		/// <summary>
		/// mono Example.exe "connection string" database schema.table...
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(Start(args));
		}

		/// <summary>
		/// Fills the Object Explorer with the server, the database and its tables, starts the
		/// plug-in in it and adds the host's own items to its menu bar.
		/// </summary>
		public static ObjectExplorerWindow Start(string[] args)
		{
			ObjectExplorerWindow explorer=(ObjectExplorerWindow)ServiceCache.GetObjectExplorer();
			SqlConnectionStringBuilder connection=new SqlConnectionStringBuilder(args[0]);
			// Only the server node gets the connection. The database node and the table nodes
			// share it from their parent.
			ExplorerNode database=explorer.AddNode(explorer.AddNode(null, "Server", connection.DataSource, null, connection), "Database", args[1], null, null);
			for(int i=2; i<args.Length; i++)
			{
				// "dbo.types" gives schema "dbo" and name "types". An argument without a dot
				// throws on parts[1].
				string[] parts=args[i].Split('.');
				explorer.AddNode(database, "Table", parts[1], parts[0], null);
			}
			explorer.Tree.ExpandAll();

			ScriptingPlugin plugin=new ScriptingPlugin();
			// The plug-in is both the scripting host handed to this host and the plug-in that this
			// host serves.
			plugin.Init(new ExampleHost(plugin));

			// Exceptions are shown in a message box, so they do not escape the menu's click
			// handler.
			explorer.Menu.MenuItems.Add("Visit site", delegate
			{
				try
				{
					plugin.OpenSite();
				}
				catch(Exception e)
				{
					MessageBox.Show(e.Message);
				}
			});
			explorer.Menu.MenuItems.Add("Code pages", delegate
			{
				string text="ANSI code page "+plugin.GetValue1()+"\r\nOEM code page ";
				try
				{
					// If this call throws, its message takes the place of the OEM number in the
					// text shown.
					text+=plugin.GetValue2();
				}
				catch(Exception e)
				{
					text+=e.Message;
				}
				MessageBox.Show(text);
			});
			return explorer;
		}

		public object GetValue(int id)
		{
			switch (id)
			{
				case 1002:
					return "The example host";
				case 1003:
					return "Data scripter";
				case 1004:
					return "Script data to file...";
				case 1005:
					// The same constant sets the batch size in StrF, so the reported fetch size
					// matches the SQL.
					return FetchRows;
				case 1006:
					return 65536;
				case 1007:
					return "0";
				case 1008:
					return "localhost/data-scripter";
				case 30019:
					return "SET";
				case 30026:
					return "ON";
				case 30027:
					return "OFF";
				case 30037:
					return "NOEXEC";
				default:
					// Any id not listed gives null.
					return null;
			}
		}

		public string GetValue2(int id)
		{
			switch (id)
			{
				case 1009:
					return "SET NOCOUNT ON\r\n\r\n";
				case 1010:
					return "The trial version scripts the first 500 rows. The full version: ";
				default:
					return null;
			}
		}

		public void InvokeSDN(string objectname, string cnnstring)
		{
			try
			{
				// For "[dbo].[types]", the text after the last '[' is "types]", and trimming gives
				// "types", so the file is named "types.sql".
				string table=objectname.Substring(objectname.LastIndexOf('[')+1).TrimEnd(']');
				scripting.InvokeSDM(1, table+".sql", "SELECT * FROM "+objectname, objectname, cnnstring);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}

		public string StrO(string s)
		{
			// Copies the query's rows into #ds and numbers them in rowstat. The second statement
			// returns only the columns, with no rows. The third returns the session id and the row
			// count.
			return "SELECT q.*, ROW_NUMBER() OVER (ORDER BY (SELECT 1)) AS rowstat INTO #ds FROM ("+s+") q; SELECT * FROM #ds WHERE 1 = 0; SELECT CAST(@@SPID AS int), COUNT(*) FROM #ds";
		}

		public string StrT(string o)
		{
			// Single quotes in the name are doubled, so it stays one literal. COALESCE gives an
			// empty string when no column matches.
			return "EXEC sp_executesql N'SELECT COALESCE(MAX(name), N'''') FROM sys.columns WHERE object_id = OBJECT_ID(@name) AND system_type_id = 189', N'@name nvarchar(776)', @name = N'"+o.Replace("'", "''")+"'";
		}

		public string StrF(int h)
		{
			// Each call consumes one batch. With the lowest rowstat at 1, rows 1 to 100 are
			// returned and deleted, so the next call starts at 101.
			return "SELECT * FROM #ds WHERE rowstat < (SELECT MIN(rowstat) FROM #ds) + "+FetchRows+" ORDER BY rowstat; DELETE FROM #ds WHERE rowstat < (SELECT MIN(rowstat) FROM #ds) + "+FetchRows;
		}

		public string StrC(int h)
		{
			return "DROP TABLE IF EXISTS #ds";
		}

		public void Invoke2(string str)
		{
			throw new NotSupportedException();
		}

		public string ComputeDigest(string str)
		{
			throw new NotSupportedException();
		}
	}
}
