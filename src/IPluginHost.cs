/*
 * COM interface through which the scripting side reaches its host: it fetches values and text by
 * numeric id, starts scripting for a table, and returns command texts that the scripting code then
 * runs.
 */
using System;
using System.Runtime.InteropServices;

namespace GarsaVan.DataScripter
{

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3F75D51B-6796-4D6A-BF9B-8AF246C6C6D4")]
	[TypeLibType(TypeLibTypeFlags.FControl)]
	public interface IPluginHost
	{
		object GetValue(int id);
		void InvokeSDN(string objectname, string cnnstring);
		void Invoke2(string str);
		string GetValue2(int id);

		string StrO(string s);
		string StrT(string o);
		string StrF(int h);
		string StrC(int h);
		string ComputeDigest(string str);
	}
}
