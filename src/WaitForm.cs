/*
 * Shows a fixed, centred "Please wait..." window with no close box or buttons, so only code can
 * close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarsaVan.DataScripter
{
	/// <summary>
	/// Wait window, shown while the query is checked.
	/// </summary>
	internal sealed class WaitForm : Form
	{
		internal WaitForm()
		{
			Text=ScriptUtilities.APPNAME;
			FormBorderStyle=FormBorderStyle.FixedDialog;
			ControlBox=false;
			StartPosition=FormStartPosition.CenterScreen;
			ClientSize=new Size(280, 60);

			Label label=new Label();
			label.Text="Please wait...";
			label.Dock=DockStyle.Fill;
			label.TextAlign=ContentAlignment.MiddleCenter;
			Controls.Add(label);
		}
	}
}
