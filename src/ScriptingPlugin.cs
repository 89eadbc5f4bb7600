/*
 * Hooks into the SQL Server Management Studio Object Explorer and writes a table's rows as INSERT
 * statements into a file. Init subscribes to selection changes; when a table node is selected, a
 * menu item is added to its context menu, and clicking it passes the table's name and connection
 * string to the host's InvokeSDN. InvokeSDM, called by the host, builds a TableScriptWriter. The
 * writer asks for a file and options, checks the query, and then runs ScriptDataAsync on a pool
 * thread. Meanwhile the UI thread polls Finished, Rows and Maxrows to drive the progress form, and
 * the worker appends buffered INSERT text to the file.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;

using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace GarsaVan.DataScripter
{
	public sealed class ScriptingPlugin : IScriptingHost
	{

		/// <summary>
		/// Just to be able to use IPluginHost
		/// </summary>
		internal IPluginHost Plugin;

		/// <summary>
		/// Process is finished
		/// </summary>
		internal bool Finished;
		/// <summary>
		/// Saved sucessfully
		/// </summary>
		internal bool Complete;
		/// <summary>
		/// Trial version
		/// </summary>
		internal bool ShowRowLimitNotice = true;

		/// <summary>
		/// Object Explorer service fetched when the plugin is constructed; both the selection
		/// handler and the menu item read the selected node through it.
		/// </summary>
		object exp = Microsoft.SqlServer.Management.UI.VSIntegration.ServiceCache.GetObjectExplorer();

		/// <summary>
		/// Alows only one child process running at one moment
		/// </summary>
		static bool invoked;

		/// <summary>
		/// Must run before any menu click or InvokeSDM, because those depend on the stored host and
		/// on the static fields set here.
		/// </summary>
		public void Init(IPluginHost plugin)
		{
			Plugin = plugin;
			((IObjectExplorerEventProvider)((IServiceProvider)exp).GetService(typeof(IObjectExplorerEventProvider))).SelectionChanged += new NodesChangedEventHandler(OnSelectionChanged);

			// The key must be set here, before anything calls XorTransform, which reads the key
			// array.
			string Bts=(string)plugin.GetValue(ScriptUtilities.BZT_ID);
			ScriptUtilities.SetXorKey(Bts);

			// LINK is appended to the row-limit message and opened by GoToSite.
			ScriptUtilities.LINK="http://"+(string)Plugin.GetValue(ScriptUtilities.AUTHOR_SITE_ID);
			ScriptUtilities.AUTHORNAME=(string)Plugin.GetValue(ScriptUtilities.AUTHOR_NAME_ID);
			ScriptUtilities.APPNAME=(string)Plugin.GetValue(ScriptUtilities.APP_NAME_ID);
		}

		private void OnSelectionChanged(object sender, NodesChangedEventArgs e)
		{
			// Reads the node selected after the change, not the one in the event arguments.
			TableNodeInfo node=new TableNodeInfo(exp);

			if (node!=null && node.IsTableNode)
			{
				IMenuHandler menu=node.MenuHandler;
				if (menu!=null)
				{
					string miname=(string)Plugin.GetValue(ScriptUtilities.MENU_ITEM_TEXT_ID);
					object[] missing=new object[]{};
					System.Type[] typs=new System.Type[]{};

					// GetMenuItems and AddChild are reached through reflection on the handler's
					// runtime type; if a method is not found, GetMethod returns null and the call
					// throws.
					MenuItem[] items=(MenuItem[])menu.GetType().GetMethod("GetMenuItems", typs).Invoke(menu, missing);
					// An existing item with the same text stops the method, so reselecting a node
					// does not stack duplicate items.
					foreach(MenuItem item in items)
						if(item.Text==miname)
							return;

					AddMenuItem(menu, "-");
					AddMenuItem(menu, miname);
				}
			}
		}

		private void AddMenuItem(IMenuHandler menu, string itemName)
		{
			// Each added item, including the "-" one, is a ScriptMenuItem bound to this plugin, so
			// clicking either runs the same Invoke.
			ScriptMenuItem item = new ScriptMenuItem(this);
			item.Text = itemName;
			object[] missing=new object[]{"", item};

			menu.GetType().GetMethod("AddChild").Invoke(menu, missing);
		}

		/// <summary>
		/// A nonzero dfl turns on the row-limit notice. All four strings arrive XOR-transformed and
		/// are transformed back here. The constructor does all the work, including the polling
		/// loop, so this call returns only after scripting ends or is cancelled.
		/// </summary>
		public void InvokeSDM(int dfl, string filename, string sql, string objectname, string cnnstring)
		{
			ShowRowLimitNotice = (dfl!=0);
			new TableScriptWriter(this, ScriptUtilities.XorTransform(filename), ScriptUtilities.XorTransform(sql), ScriptUtilities.XorTransform(cnnstring), ScriptUtilities.XorTransform(objectname));
		}

		#region TableScriptWriter
		[ComVisible(false)]
		sealed class TableScriptWriter : ScriptUtilities
		{
			/// <summary>
			/// Written by the worker thread and polled by the UI loop. Maxrows stays 0 until the
			/// row count is read, which keeps the progress form from appearing.
			/// </summary>
			internal int Maxrows;

			/// <summary>
			/// Сколько записано
			/// </summary>
			internal int Rows;

			private readonly ScriptingPlugin scripting;

			private const int SELECT_ID=30002;
			private const int FROM_ID=30004;
			private const int WHERE_ID=30011;
			private const int RAISERROR_ID=30015;
			private const int SYSPROCESSES_ID=30018;
			private const int SET_ID=30019;
			private const int LAST_ID=30020;
			private const int DBO_ID=30021;
			private const int NOTEXISTS_ID=30023;
			private const int IF_ID=30025;
			private const int ON_ID=30026;
			private const int OFF_ID=30027;
			private const int SPID_ID=30030;
			private const int AND_ID=30031;
			private const int BATCH_ID=30032;
			private const int MASTER_ID=30033;
			private const int NOEXEC_ID=30037;

			/// <summary>
			/// Set by the worker when the row count is zero; the constructor then shows the
			/// empty-table message instead of the completion one.
			/// </summary>
			private bool flag_is_empty=false;

			internal TableScriptWriter(ScriptingPlugin scripting, string filename, string sql, string cnnstring, string objectname)
			{
				this.scripting=scripting;

				// Nothing runs unless a file is chosen and the options form is accepted; that form
				// can change filename and sql through ref.
				if (DialogSave(ref filename))
				{
					CodingFile code;
					int speccodepage, delimiteach;
					bool accepted;
					string dateformat;
					new OptionsForm(scripting, ref filename, out accepted, out code, out speccodepage, out delimiteach, ref sql, out dateformat);
					
					if (!accepted)
						return;


					
					DateTime ti=DateTime.Now;

					// Reset so the loop below waits for this run's worker, which sets Finished in
					// its own finally.
					scripting.Finished = false;
					scripting.Complete=false;
					Maxrows=0;
					Rows=0;

					WaitForm waitForm=new WaitForm();
					waitForm.Show();
					
					try
					{
						
						// Validates the query on a separate connection first. A failure here skips
						// the worker and leaves the constructor with the exception after the outer
						// finally closes the wait form.
						TestSql(cnnstring, sql);
						
						
						// BeginInvoke runs ScriptDataAsync on a thread-pool thread with no
						// callback, so its errors are handled inside it. Fetch and cache sizes
						// come from the host.
						new SDADelegate(this.ScriptDataAsync).BeginInvoke(
							cnnstring: cnnstring,
							objectname: objectname, 
							filename: filename, 
							code: code, 
							speccodepage: speccodepage, 
							delimiteach: delimiteach,
							sql:sql, 
							dateformat: dateformat,
							fetchrows:(int)scripting.Plugin.GetValue(ScriptUtilities.FETCH_ROWS_ID),
							cachesize:(int)scripting.Plugin.GetValue(ScriptUtilities.CACHE_SIZE_ID),
							callback: null, 
							@object: null);

						
						sql=null;

						
						ProgressForm progressForm=null;

					    try
					    {
							int oldpercent=-1;
							string origtext=null;
							DateTime prev=DateTime.Now;
							TimeSpan ts0=new TimeSpan(0);


							// Polls every 10 ms, pumping messages with DoEvents so the forms stay
							// responsive, until the worker sets Finished.
							while(!scripting.Finished)
							{
								if (Maxrows>0)
								{
									const int pst=100;
									// Integer percent: 250 of 1000 rows gives 25.
									int percent=Rows*pst/Maxrows;

									// The progress form replaces the wait form the first time
									// Maxrows is known. Later passes update it only when the
									// percent changes.
									if (progressForm==null)
									{
										if (waitForm.Visible)
											waitForm.Close();
								
										Application.DoEvents();

										prev=DateTime.Now;
										progressForm=new ProgressForm(scripting);
										progressForm.progressBar.Maximum=Maxrows;
										progressForm.Show();
										origtext=progressForm.Text;
									}
									else
										if (progressForm!=null && progressForm.Visible && oldpercent!=percent)
									{
										progressForm.progressBar.Value=Rows;
										progressForm.lbRows.Text="Scripted "+Rows+" of "+Maxrows+" records  ("+percent+"%)";
										progressForm.Text=origtext+"   -   "+percent+"% scripted";

										if (percent>25 || Rows>100000)
										{
											// Scales elapsed time to all rows: 30 s for 250 of
											// 1000 rows gives 120 s total, so 90 s are left. The
											// gate above keeps Rows above zero for the division,
											// and only a lower estimate replaces the shown one.
											TimeSpan ts1=DateTime.Now-prev, ts2=new TimeSpan(ts1.Ticks*Maxrows/Rows), ts=ts2-ts1;

											if (ts<ts0 || ts0==new TimeSpan(0))
											{
												progressForm.lbTime.Text="Estimated time "+new DateTime(ts.Ticks).ToLongTimeString();
												ts0=ts;
											}
										}
										
										oldpercent=percent;
									}
								}
								
								Application.DoEvents();
								
								Thread.Sleep(10);
							}
						}					
					    finally
					    {
					    	if (progressForm!=null)
					    	
								if (progressForm.Visible)
									progressForm.Close();
					    }
					}
					finally
					{
						if (waitForm.Visible)
							waitForm.Close();
					}					
					
					// Complete is set only when the worker finished without an exception. An empty
					// table shows only the empty notice.
					if (scripting.Complete && !flag_is_empty)
					{
						DateTime to=DateTime.Now;
						TimeSpan ts=to-ti;
						MessageBox.Show("Scripting complete\r\nExecution time "+new DateTime(ts.Ticks).ToLongTimeString());
					}

					if (flag_is_empty)
						ShowMessage("The table is empty");
				}
			}

			#region Scripting
			/// <summary>
			/// Parameter names must match the named arguments passed to BeginInvoke.
			/// </summary>
			delegate void SDADelegate(string objectname, string cnnstring, string filename, CodingFile code, int speccodepage, int delimiteach, string sql, string dateformat, int fetchrows, int cachesize);
			/// <summary>
			/// Runs on the pool thread with its own connection. The host-built query's first result
			/// set supplies the column names, and its second supplies the spid and the row total. A
			/// host-built fetch command is then re-run until Rows reaches Maxrows or Finished is
			/// set. Errors are reported through errmsg, and Finished is set in a finally so the UI
			/// loop always ends.
			/// </summary>
			private void ScriptDataAsync(
				string objectname,
				string cnnstring, 
				string filename, 
				CodingFile code,
				int speccodepage,
				int delimiteach,
				string sql,
				string dateformat,
				int fetchrows,
				int cachesize)
			{
				try
				{
					Encoding e=GetEncodingFor(code, speccodepage);
					try
					{

						SqlConnection cnn=new SqlConnection(cnnstring);
						cnn.Open();

						try
						{

							int spid=0;

							// A non-empty result is a column name, matched exactly and
							// case-sensitively below; that column is left out of the INSERTs.
							string rowversion=RecognizeRowversionColumn(cnn, objectname);
							// The SQL is transformed before StrO and the result is transformed
							// back, so the host works on transformed text.
							string initsql=XorTransform(scripting.Plugin.StrO(XorTransform(sql)));
							
							SqlCommand cmd=new SqlCommand(initsql, cnn);
							
							initsql=null;
							// A timeout of 0 removes the time limit for the long reads.
							cmd.CommandTimeout=0;
							string inscmd="INSERT INTO "+objectname+" (";
							
							SqlDataReader dr=cmd.ExecuteReader();
							
							try
							{
								int rowstatIndexIgnored=-1;
								int rowversionIndexIgnored=-1;
								int firstIndex=0;
								
								try
								{

									StringBuilder sb=new StringBuilder();
									sb.Append(inscmd);
									
									// Each run starts from a fresh file, because all later writes
									// append.
									if (File.Exists(filename))
										File.Delete(filename);

									Application.DoEvents();
									Thread.Sleep(0);

#region Find ignored fields		
									
									
									// Searches from the end, so the last column named rowstat, in
									// any letter case, is the one skipped.
									for(int i=dr.FieldCount-1; i>=0; i--)
									{
										if (dr.GetName(i).ToLower()=="rowstat")
										{
											rowstatIndexIgnored=i;
											break;
										}
									}
									
									if(rowversion.Length>0)
									{
										for(int i=0; i<dr.FieldCount; i++)
										{
											if (dr.GetName(i)==rowversion)
											{
												rowversionIndexIgnored=i;
												break;
											}
										}
									}

									// The comma goes before every column written but the first.
									while(firstIndex==rowstatIndexIgnored || firstIndex==rowversionIndexIgnored)
										firstIndex++;

									for(int i=0; i<dr.FieldCount; i++)
									{
										if (i!=rowstatIndexIgnored && i!=rowversionIndexIgnored)
										{
											if (i!=firstIndex)
											{
												sb.Append(", ");
											}
											
											sb.Append(  SquareQuoted(dr.GetName(i))  );
										}
									}

#endregion
									
									sb.Append(@") VALUES (");
									inscmd=sb.ToString();

#region Get maxrows									
									
									// The second result set carries one row: column 0 is the spid
									// later passed to StrF and StrC, and column 1 is the row
									// total.
									dr.NextResult();
									
									dr.Read();
									{
										Maxrows=dr.GetInt32(1);
										spid= dr.GetInt32(0);
									}
#endregion

								}
								finally
								{
									dr.Close();
								}
								
								if (Maxrows==0)
									flag_is_empty=true;


								// The same fetch command is re-executed by the loop below until
								// Rows reaches Maxrows or Finished is set.
								cmd=new SqlCommand(XorTransform(scripting.Plugin.StrF(spid)), cnn);

								cmd.CommandTimeout=0;
								
								StringBuilder sb2=new StringBuilder();
								// The output starts with the host's text for id 1009.
								sb2.Append((string)scripting.Plugin.GetValue2(1009));

								while(Rows<Maxrows && !scripting.Finished)
								{
									dr=cmd.ExecuteReader();

									try
									{

										while(dr.Read() && !scripting.Finished)
										{
											sb2.Append(inscmd);
												
											for(int i=0; i<dr.FieldCount; i++)
											{
												if (i!=rowstatIndexIgnored && i!=rowversionIndexIgnored)
												{
													if (i!=firstIndex)
													{
														sb2.Append(", ");
													}
														
													object val=dr.GetValue(i);
													// String literals get the N prefix only when the
													// file encoding is Unicode or UTF8.
													sb2.Append( FormatValue(val, (code==CodingFile.Unicode || code==CodingFile.UTF8), dateformat) );
												}
											}
								
											sb2.Append(")\r\n");

											// The buffer is flushed once it reaches cachesize
											// characters. Each flush writes a snapshot string, so
											// clearing sb2 afterwards does not affect the write.
											if (sb2.Length>=cachesize)
											{
												FileAppender.AppendToFile(filename, sb2.ToString(), e);
												sb2.Length=0;
											}


											Rows++;

											// With ShowRowLimitNotice on, the 500th row sets
											// Finished. That ends both loops after this row's text
											// is appended, and the remaining buffer is still
											// written below.
											if (Rows>=500)
												if (scripting.ShowRowLimitNotice)
											{
												scripting.Finished=true;
												ShowMessage((string)scripting.Plugin.GetValue2(1010)+ScriptUtilities.LINK);
											}


											// A GO line follows every delimiteach rows: with 1000,
											// after rows 1000, 2000 and so on. Zero or less writes
											// none.
											if (delimiteach>0)
											{
												if (Rows>0)
												{
													if (Rows%delimiteach==0)
													{
														sb2.Append("GO\r\n\r\n");
													}
												}
											}
										}
										
										// Writes what remains after each batch, so nothing is held
										// across executions.
										FileAppender.AppendToFile(filename, sb2.ToString(), e);
										sb2.Length=0;
									}
									finally
									{
										dr.Close();
									}
								}
							}
							finally
							{	
								// The host's closing command for the spid runs even when reading
								// fails, and it runs before the connection closes.
								cmd=new SqlCommand(XorTransform(scripting.Plugin.StrC(spid)), cnn);

								cmd.ExecuteNonQuery();
							}
							
						}
						finally
						{
							cnn.Close();
						}
					
						// Every append has been written by now. Taking SyncObj also waits for any
						// other writer holding the lock before Complete is set.
						lock(SyncObj)
						{
						}
						
						// Reached only when nothing above threw.
						scripting.Complete=true;
					}
					finally
					{
						scripting.Finished=true;
					}
				}
				catch(Exception imp)
				{
					errmsg(imp);
				}
			}
			#endregion

			#region FormatValue
			/// <summary>
			/// Types are tested in order. Anything unlisted, such as decimal or long, falls to
			/// invariant Convert.ToString, so 1.5m gives 1.5.
			/// </summary>
			private static string FormatValue(object val, bool unicode, string dateformat)
			{
				if (val==null || val is DBNull)
				{
					return "NULL";
				}

				if (val is int)
				{
					return ((int)val).ToString();
				}
				
				if (val is bool)
				{
					if (!(bool)val)
					{
						return "0";
					}
					else
					{
						return "1";
					}
				}

				if (val is DateTime)
				{
					return SqlQuoted( FormatedDateTime((DateTime)val, dateformat) );
				}

				if (val is string)
				{
					// A NUL splits the literal around it: a\0b becomes 'a'+CHAR(0)+'b', or
					// N'a'+CHAR(0)+'b' with the prefix.
					string str=((unicode) ? "N" : "")+SqlQuoted((string)val);
					
					str=str.Replace("\0", "'+CHAR(0)+'");

					return str;
				}

				if (val is byte[])
				{
					return ("0x"+HexStr((byte[])val));
				}

				if (val is System.Guid)
				{
					// Guid's default hyphenated form, uppercased and quoted.
					return "'" + Convert.ToString(val, CultureInfo.InvariantCulture).ToUpperInvariant() + "'";
				}

				if (val is TimeSpan)
				{
					return SqlQuoted( Convert.ToString(val, CultureInfo.InvariantCulture) );
				}

				if (val is DateTimeOffset)
				{
					// Seven fractional digits plus the offset, such as 10:00:00.0000000 +02:00
					// after the date.
					return SqlQuoted( ((DateTimeOffset)val).ToString("yyyy-MM-dd HH:mm:ss.fffffff zzz", CultureInfo.InvariantCulture) );
				}

				// Floating point values are written with as many digits as they need to read back
				// the same.
				if (val is double || val is float)
				{
					return ((IFormattable)val).ToString("R", CultureInfo.InvariantCulture);
				}

				return Convert.ToString(val, CultureInfo.InvariantCulture);
			}
			#endregion

			#region TestSql
			/// <summary>
			/// For validation purposes
			/// 
			/// throws SqlException
			/// </summary>
			private void  TestSql(string cnnstring, string sql)
			{
				SqlConnection cnn=new SqlConnection(cnnstring);
				SqlCommand cmd;

				cnn.Open();
				
				try
				{
					cmd=new SqlCommand("", cnn);

					{
						cmd.CommandText=scripting.Plugin.GetValue(SET_ID)+" "+scripting.Plugin.GetValue(NOEXEC_ID)+" "+scripting.Plugin.GetValue(ON_ID);
						cmd.ExecuteNonQuery();
					}

					try
					{
						
						cmd.CommandText=sql;
						cmd.ExecuteNonQuery();

					}
					finally
					{
						{
							cmd.CommandText=scripting.Plugin.GetValue(SET_ID)+" "+scripting.Plugin.GetValue(NOEXEC_ID)+" "+scripting.Plugin.GetValue(OFF_ID);
							cmd.ExecuteNonQuery();
						}
					}
				}
				finally
				{
					cnn.Close();
				}
			}
			#endregion

			#region RecognizeRowversionColumn
			/// <summary>
			/// Sends the object name through the host's StrT and runs the returned text, returning
			/// the first column of the first row.
			/// </summary>
			private string RecognizeRowversionColumn(SqlConnection cnn, string objectname)
			{
				string o=XorTransform(scripting.Plugin.StrT(XorTransform(objectname)));
				
				SqlCommand cmd;
				cmd=new SqlCommand(o, cnn);
				
				o=null;
				return (string)cmd.ExecuteScalar();
			}
			#endregion


			#region FileAppender
			[ComVisible(false)]
			sealed class FileAppender : ScriptUtilities
			{
				/// <summary>
				/// Each append is written on the caller's thread before it returns, so the chunks
				/// land on disk in the order they were produced.
				/// </summary>
				internal static void AppendToFile(string filename, string str, System.Text.Encoding encoding)
				{
					lock(SyncObj)
					{
						StreamWriter sw=new StreamWriter(filename, true, encoding);	
						
						try
						{
							sw.Write(str);
							sw.Flush();
						}
						finally
						{
							sw.Close();
						}
					}
				}
			}
			#endregion
		}
		#endregion

		#region TableNodeInfo
		/// <summary>
		/// Wraps the first selected Object Explorer node. With no selection, node stays null and
		/// every property returns null or false.
		/// </summary>
		private sealed class TableNodeInfo : ScriptUtilities
		{
			INodeInformation node;

			internal TableNodeInfo(object oe)
			{
				int nodecount;
				INodeInformation[] nodes;

				((IObjectExplorerService)oe).GetSelectedNodes(out nodecount, out nodes);
				
				if (nodecount>0)
				{
					node=nodes[0];
				}
			}

			string Name
			{
				get
				{
					if (node==null)
						return null;

					object o=node["Name"];
					if (o==null)
						return null;
					else
						return o.ToString();
				}
			}

			string Schema
			{
				get
				{
					if (node==null)
						return null;

					object o=node["Schema"];
					if (o==null)
					{
						return null;
					}
					else
					{
						return o.ToString();
					}
				}
			}

			string DatabaseName
			{
				get
				{
					if (node==null)
						return null;

					INodeInformation o=node.Parent;
					if (o==null)
						return null;
					else
						return o.Name;
				}
			}

			internal string QualifiedName
			{
				get
				{
					if (node==null)
						return null;

					if (Name==null || Schema==null)
						return null;
					else
						return BuildQualifiedName(Schema, Name);
				}
			}

			internal bool IsTableNode
			{
				get
				{
					if (node==null)
						return false;
					

					// Decided by substrings of the node's context path: it must name a server, a
					// database, a table and a schema, and QualifiedName must be non-null, which
					// also requires both Name and Schema.
					INodeContext ctx=(INodeContext)node;
					string lctext=ctx.Context;

							return 
								lctext.Contains("Server[@Name='")
								&& lctext.Contains("']/Database[@Name='")
								&& lctext.Contains("/Table[@Name")
								&& (lctext.Contains("@Schema"))
								
								&& (QualifiedName!=null)
					;
				}
			}
						  
			internal string ConnectionString
			{
				get
				{
					if (DatabaseName==null)
						return null;

					INodeContext ctx=(INodeContext)node;
					
					// Database is placed after the node's own string, so it wins over any database
					// that string names.
					return ctx.Connection.ConnectionString+";Database="+DatabaseName;
				}
			}

			internal IMenuHandler MenuHandler
			{
				get
				{
					if (node==null)
						return null;
					else
					{
						return (IMenuHandler)((IServiceProvider)node).GetService(typeof(IMenuHandler));
					}
				}
			}
		}
		#endregion

		#region ScriptMenuItem
		private sealed class ScriptMenuItem : ToolsMenuItemBase
		{
			private ScriptingPlugin scripting;
			
			internal ScriptMenuItem(ScriptingPlugin scripting)
			{
				this.scripting = scripting;
			}

			/// <summary>
			/// The static invoked flag rejects a click while an earlier InvokeSDN call has not
			/// returned. It is cleared in finally even if that call throws.
			/// </summary>
			protected override void Invoke()
			{
				if (invoked)
				{
					MessageBox.Show("Can't begin new scripting process until previous one is finished");
					return;
				}
				
				TableNodeInfo tn=new TableNodeInfo(scripting.exp);
				
				if (tn.IsTableNode)
				{
					invoked=true;
					try
					{
						scripting.Plugin.InvokeSDN(tn.QualifiedName, tn.ConnectionString);

					}
					finally
					{
						invoked=false;
					}
				}
			}

			public override object Clone()
			{
				return new object();
			}
		}
		#endregion

		public int GetValue1()
		{
			// The current ANSI code page number.
			return  System.Text.Encoding.Default.CodePage;
		}
		public int GetValue2()
		{
			// Uses the same search as GetOemCodePage, so it throws when no match is found.
			return ScriptUtilities.GetOemCodePage();
		}

		public void OpenSite()
		{
			ScriptUtilities.GoToSite();
		}
	}
}
