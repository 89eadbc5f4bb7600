/*
 * Shared helpers for the data scripter: quoting names and values for T-SQL, formatting dates and
 * bytes, picking a file encoding, showing dialogs and messages, and a repeating-key XOR over
 * strings. The static fields LINK, AUTHORNAME and APPNAME and the key array are filled in by the
 * plugin's Init and read by later callers. SetXorKey must therefore run before XorTransform.
 * SyncObj is the lock shared by every class deriving from this one.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Runtime.InteropServices;

namespace GarsaVan.DataScripter
{
	[ComVisible(false)]
	enum CodingFile
	{
		Ansi=0,
		Oem=1,
		Unicode=2,
		UTF8=3,
		Special=4,
	}

	[ComVisible(false)]
	class ScriptUtilities
	{
		internal static void GoToSite()
		{
			Process.Start(ScriptUtilities.LINK);
		}

		internal const int BY_ID=2001;
		internal const int BM_ID=2002;
		internal const int BD_ID=2003;

		internal const int AUTHOR_MAIL_ID=1001;
		internal const int AUTHOR_NAME_ID=1002;
		internal const int APP_NAME_ID=1003;
		internal const int MENU_ITEM_TEXT_ID=1004;
		internal const int FETCH_ROWS_ID=1005;
		internal const int CACHE_SIZE_ID=1006;
		internal const int BZT_ID=1007;
		internal const int AUTHOR_SITE_ID=1008;

		internal static string LINK;
		internal static string AUTHORNAME;
		internal static string APPNAME;

		static byte[] bts;

		/// <summary>
		/// Parses a space-separated list of decimal numbers into the key. Empty items from repeated
		/// spaces are skipped, so "12  7" gives {12, 7}. Each value is cast to byte, so 300 becomes
		/// 44. A non-numeric item makes int.Parse throw.
		/// </summary>
		internal static void SetXorKey(string bts1)
		{
			string[] items=bts1.Split(" ".ToCharArray());
			bts=new byte[items.Length];
			int i=0;
			

			
			ArrayList ar=new ArrayList();
			
			foreach(string s in items)
				if(s.Length>0)
				{
					ar.Add((byte)int.Parse(s.Trim()));
					i++;
				}
			
			bts=(byte[])ar.ToArray(typeof(byte));
		}


		protected static Object SyncObj=new Object();


		/// <summary>
		/// Returns true and writes the chosen path back into filename only when the user confirms.
		/// On cancel, filename keeps its value.
		/// </summary>
		internal static bool DialogSave(ref string filename)
		{
			SaveFileDialog dlg=new SaveFileDialog();
			dlg.DefaultExt="sql";
			dlg.FileName=filename;
			dlg.AddExtension=true;
			dlg.CreatePrompt=false;
			dlg.CheckPathExists=true;
			dlg.CheckFileExists=false;
			dlg.OverwritePrompt=true;
			dlg.Title="Script data to file";
			
			bool result=(dlg.ShowDialog()==DialogResult.OK);
			
			if (result)
			{
				filename=dlg.FileName;
			}
			
			return result;
		}

		/// <summary>
		/// XORs only the low byte of each UTF-16 char with the key byte at index i modulo key
		/// length; the high byte is kept. Applying it twice restores the input. With key {5}, 'A'
		/// (0x41) becomes 'D' (0x44). An empty key yields an empty string, and a key never set
		/// leaves bts null.
		/// </summary>
		internal static string XorTransform(string str)
		{
			int strlen=str.Length;
				
			StringBuilder sb=new StringBuilder();
			
			if (bts.Length>0)
			{
				char[] arr=str.ToCharArray();
				
				for(int i=0; i<strlen; i++)
				{
					int num=i%bts.Length;
					byte b=bts[num];
					
					ushort u1=arr[i];
					
					byte a1=(byte)(u1%256);
					byte a2=(byte)(u1/256);
					
					a1^=b;
						
					u1=(ushort)(a2*256+a1);
						
					char ch=(char)u1;
					
					sb.Append(ch);
				}
			}
			
			return sb.ToString();
		}

		internal static void ShowMessage(object obj)
		{
			MessageBox.Show(Convert.ToString(obj));
		}
	
		internal static void errmsg(string msg)
		{
			MessageBox.Show("EXCEPTION\r\n\r\n"+msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		internal static void errmsg(Exception e)
		{
			errmsg(e.Message);
		}

		/// <summary>
		/// Brackets an identifier and doubles each closing bracket, so a]b becomes [a]]b].
		/// </summary>
		internal static string SquareQuoted(string name)
		{
			return "["+name.Replace( "]" , "]]" )+"]";
		}

		internal string BuildQualifiedName( string schema, string name )
		{
			if (name==null || schema==null || name.Length==0 || schema.Length==0)
				throw new Exception("Incorrect parameter");

			return SquareQuoted(schema)+"."+SquareQuoted(name);
		}

		/// <summary>
		/// Single-quotes a literal and doubles embedded quotes, so O'Hara becomes 'O''Hara'.
		/// </summary>
		internal static string SqlQuoted(string val)
		{
			return "'"+val.Replace( "'" , "''" )+"'";
		}

		/// <summary>
		/// Uri.HexEscape yields %XX in uppercase. Dropping the percent sign leaves two hex digits
		/// per byte, so {0x0A, 0xFF} gives 0AFF.
		/// </summary>
		internal static string HexStr(byte[] data)
		{
			System.Text.StringBuilder rslt=new System.Text.StringBuilder();

			foreach(byte b in data)
			{
				rslt.Append(Uri.HexEscape(Convert.ToChar(b)).Replace("%", ""));
			}

			return rslt.ToString();
		}

		/// <summary>
		/// A 24-hour time is appended only when some time part is nonzero, and milliseconds only
		/// when they are nonzero. A value at 04:05:06.007 gets " 04:05:06.007" after the formatted
		/// date; one at exactly midnight gets nothing added.
		/// </summary>
		internal static string FormatedDateTime(DateTime date, string dateformat)
		{
			string datetimeval=date.ToString(dateformat);
			int hour=date.Hour;
			int min=date.Minute;
			int sec=date.Second;
			int msec=date.Millisecond;
			if (msec>0 || sec>0 || min>0 || hour>0)
			{
				datetimeval=datetimeval+" "+hour.ToString("00")+":"+min.ToString("00")+":"+sec.ToString("00");
				if (msec>0)
				{
					datetimeval=datetimeval+"."+msec.ToString("000");
				}
			}

			return datetimeval;
		}

		/// <summary>
		/// Ansi and any unlisted value fall to Encoding.Default. Special uses the code page number
		/// passed in, which Encoding.GetEncoding rejects if it is unknown.
		/// </summary>
		internal static Encoding GetEncodingFor(CodingFile code, int special)
		{
			switch (code)
			{
				case CodingFile.Unicode:
					return Encoding.Unicode;
				case CodingFile.Oem:
					return Encoding.GetEncoding(GetOemCodePage());
				case CodingFile.Special:
					return Encoding.GetEncoding(special);
				case CodingFile.UTF8:
					return Encoding.UTF8;
				default:
					return Encoding.Default;
			}

		}

		/// <summary>
		/// Takes the first encoding listed whose WindowsCodePage equals the ANSI code page but
		/// whose own code page differs. It throws when none matches.
		/// </summary>
		internal static int GetOemCodePage()
		{
			int acp=Encoding.Default.CodePage;
			foreach(EncodingInfo ei in Encoding.GetEncodings())
			{
				Encoding e=ei.GetEncoding();
				if ((e.WindowsCodePage==acp) && (ei.CodePage!=acp))
				{
					return ei.CodePage;
				}
			}		
		
			throw new Exception("OEM codepage is not supported here");
		}
	}
}
