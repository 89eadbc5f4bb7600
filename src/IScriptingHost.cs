/*
 * COM interface the host calls on the scripting side. It hands over the host object, starts
 * writing a table's rows to a file from XOR-transformed arguments, opens the site link, and
 * reports two code page numbers.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace GarsaVan.DataScripter
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("E34640C8-7DC5-489b-907B-7C91AC816D5B")]
	public interface IScriptingHost
	{
		void Init(IPluginHost plugin);
		void InvokeSDM(int dfl, string filename, string sql, string objectname, string cnnstring);
		void OpenSite();
		int GetValue1();
		int GetValue2();
	}
}
