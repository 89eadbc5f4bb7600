/*
 * Collects one export's settings in a modal dialog. The constructor builds the fields and fills
 * them from the ref inputs and fixed defaults, then shows the dialog. It copies every field back
 * to its ref or out parameter whichever button closed it, and disposes the form before returning,
 * so callers read only the parameters. An OK is still turned into accepted false, after the error
 * is shown, when GetEncodingFor throws for the chosen encoding and code page. AddField lays each
 * caption and control out as one row at a given top.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarsaVan.DataScripter
{
	/// <summary>
	/// Options of one export, shown modally from the constructor. OK gives accepted true
	/// unless the chosen encoding can't be had here; Cancel gives false.
	/// </summary>
	internal sealed class OptionsForm : Form
	{
		/// <summary>
		/// Internal so that code outside the form, such as the tests, can set the fields while the
		/// dialog is shown.
		/// </summary>
		internal TextBox tbFileName=new TextBox();
		internal ComboBox cbCoding=new ComboBox();
		internal NumericUpDown nuCodePage=new NumericUpDown();
		internal NumericUpDown nuDelimitEach=new NumericUpDown();
		internal TextBox tbDateFormat=new TextBox();
		internal TextBox tbSql=new TextBox();

		internal OptionsForm(ScriptingPlugin scripting, ref string filename, out bool accepted, out CodingFile code, out int speccodepage, out int delimiteach, ref string sql, out string dateformat)
		{
			Text=ScriptUtilities.APPNAME+" - options";
			FormBorderStyle=FormBorderStyle.FixedDialog;
			StartPosition=FormStartPosition.CenterScreen;
			ClientSize=new Size(480, 330);

			tbFileName.Text=filename;
			cbCoding.DropDownStyle=ComboBoxStyle.DropDownList;
			// Items are boxed CodingFile values in declaration order, so the cast of SelectedItem
			// after the dialog gives the enum back.
			foreach(CodingFile c in Enum.GetValues(typeof(CodingFile)))
				cbCoding.Items.Add(c);
			cbCoding.SelectedItem=CodingFile.UTF8;
			// NumericUpDown's default Maximum is 100, and assigning a Value above Maximum throws,
			// so Maximum must be raised before Value is set to the default code page.
			nuCodePage.Maximum=65535;
			nuCodePage.Value=System.Text.Encoding.Default.CodePage;
			// With a Maximum of int.MaxValue and the default Minimum of 0, the later cast to int
			// can't overflow and the count can't be negative.
			nuDelimitEach.Maximum=int.MaxValue;
			nuDelimitEach.Value=100;
			// SQL Server reads yyyyMMdd the same in every language.
			tbDateFormat.Text="yyyyMMdd";
			tbSql.Multiline=true;
			tbSql.ScrollBars=ScrollBars.Vertical;
			tbSql.Text=sql;
			tbSql.Height=120;

			AddField("File name", tbFileName, 10);
			AddField("Encoding", cbCoding, 40);
			AddField("Code page for Special", nuCodePage, 70);
			AddField("GO after every N rows (0: none)", nuDelimitEach, 100);
			AddField("Date format", tbDateFormat, 130);
			AddField("Query", tbSql, 160);

			Button btOk=new Button();
			btOk.Text="OK";
			btOk.DialogResult=DialogResult.OK;
			btOk.Location=new Point(310, 295);
			Button btCancel=new Button();
			btCancel.Text="Cancel";
			btCancel.DialogResult=DialogResult.Cancel;
			btCancel.Location=new Point(395, 295);
			Controls.Add(btOk);
			Controls.Add(btCancel);
			AcceptButton=btOk;
			CancelButton=btCancel;

			// ShowDialog blocks until OK or Cancel sets DialogResult; Escape counts as Cancel
			// through CancelButton.
			accepted=(ShowDialog()==DialogResult.OK);

			// Copied even on Cancel, because out parameters must be assigned on every path, and
			// before Dispose, which is what leaves the controls readable.
			filename=tbFileName.Text;
			code=(CodingFile)cbCoding.SelectedItem;
			speccodepage=(int)nuCodePage.Value;
			delimiteach=(int)nuDelimitEach.Value;
			sql=tbSql.Text;
			dateformat=tbDateFormat.Text;
			Dispose();

			if (accepted)
			{
				try
				{
					// The Encoding is thrown away; the call only proves it can be made, e.g. Oem
					// throws "OEM codepage is not supported here".
					ScriptUtilities.GetEncodingFor(code, speccodepage);
				}
				catch(Exception e)
				{
					ScriptUtilities.errmsg(e);
					accepted=false;
				}
			}
		}

		void AddField(string caption, Control control, int top)
		{
			Label label=new Label();
			label.Text=caption;
			label.SetBounds(10, top+3, 200, 20);
			// The control keeps its own height, so the 120 set on the multiline query box before
			// it is added survives.
			control.SetBounds(215, top, 255, control.Height);
			Controls.Add(label);
			Controls.Add(control);
		}
	}
}
