/*
 * Shows an export's progress in a bar and two labels, which it leaves to the export to update.
 * Without a close box, the only way out is Cancel, which just sets scripting.Finished to true.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarsaVan.DataScripter
{
	/// <summary>
	/// Progress window of an export. Cancel sets the plug-in's Finished, which stops the export.
	/// </summary>
	internal sealed class ProgressForm : Form
	{
		internal ProgressBar progressBar=new ProgressBar();
		internal Label lbRows=new Label();
		internal Label lbTime=new Label();

		internal ProgressForm(ScriptingPlugin scripting)
		{
			Text="Scripting data";
			FormBorderStyle=FormBorderStyle.FixedDialog;
			ControlBox=false;
			StartPosition=FormStartPosition.CenterScreen;
			ClientSize=new Size(400, 120);

			progressBar.SetBounds(10, 10, 380, 20);
			lbRows.SetBounds(10, 40, 380, 20);
			lbTime.SetBounds(10, 60, 380, 20);

			Button btCancel=new Button();
			btCancel.Text="Cancel";
			btCancel.Location=new Point(315, 88);
			// The button has no DialogResult, so clicking it does not close the form; something
			// else must close it.
			btCancel.Click+=delegate { scripting.Finished=true; };
			CancelButton=btCancel;

			Controls.AddRange(new Control[] { progressBar, lbRows, lbTime, btCancel });
		}
	}
}
