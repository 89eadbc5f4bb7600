// Stand-in for SQL Server Management Studio (SSMS), which can't be had here: its Object Explorer, with
// only the members that the plug-in calls and a window of server, database and table nodes to run it in.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Microsoft.SqlServer.Management.UI.VSIntegration
{
	public static class ServiceCache
	{
		static ObjectExplorer.ObjectExplorerWindow explorer;

		/// <summary>
		/// The one Object Explorer of the process, made on first use.
		/// </summary>
		public static object GetObjectExplorer()
		{
			if (explorer==null)
				explorer=new ObjectExplorer.ObjectExplorerWindow();
			return explorer;
		}
	}
}

namespace Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer
{
	public interface IObjectExplorerService
	{
		void GetSelectedNodes(out int arraySize, out INodeInformation[] nodes);
	}

	public delegate void NodesChangedEventHandler(object sender, NodesChangedEventArgs args);

	public class NodesChangedEventArgs : EventArgs
	{
	}

	public interface IObjectExplorerEventProvider
	{
		event NodesChangedEventHandler SelectionChanged;
	}

	public interface INodeInformation
	{
		object this[string propertyName] { get; }
		string Name { get; }
		INodeInformation Parent { get; }
	}

	public interface INodeContext
	{
		string Context { get; }
		SqlConnectionStringBuilder Connection { get; }
	}

	public interface IMenuHandler
	{
	}

	/// <summary>
	/// A node's menu: the plug-in finds GetMenuItems and AddChild by name.
	/// </summary>
	public class MenuHandler : IMenuHandler
	{
		readonly List<MenuItem> items=new List<MenuItem>();

		public MenuItem[] GetMenuItems()
		{
			return items.ToArray();
		}

		public void AddChild(string key, MenuItem item)
		{
			items.Add(item);
		}
	}

	public abstract class ToolsMenuItemBase : MenuItem
	{
		protected ToolsMenuItemBase()
		{
			Click+=delegate { Invoke(); };
		}

		protected abstract void Invoke();

		public abstract object Clone();
	}

	/// <summary>
	/// A tree node whose context string has the form SSMS gives: each level as
	/// Type[@Name='name'], tables with " and @Schema='schema'" inside the brackets.
	/// </summary>
	public class ExplorerNode : TreeNode, INodeInformation, INodeContext, IServiceProvider
	{
		readonly string schema;
		readonly MenuHandler menu=new MenuHandler();

		internal ExplorerNode(ExplorerNode parent, string type, string name, string schema, SqlConnectionStringBuilder connection)
			: base(name)
		{
			Name=name;
			this.schema=schema;
			Connection=connection ?? parent.Connection;
			Context=(parent==null ? "" : parent.Context+"/")+type+"[@Name='"+name+"'"+(schema==null ? "" : " and @Schema='"+schema+"'")+"]";
		}

		public object this[string propertyName]
		{
			get
			{
				return propertyName=="Name" ? Name : propertyName=="Schema" ? schema : null;
			}
		}

		INodeInformation INodeInformation.Parent
		{
			get { return Parent as ExplorerNode; }
		}

		public string Context { get; }

		public SqlConnectionStringBuilder Connection { get; }

		public object GetService(Type serviceType)
		{
			return serviceType==typeof(IMenuHandler) ? menu : null;
		}
	}

	/// <summary>
	/// The Object Explorer window: selecting a node raises SelectionChanged, right-clicking it
	/// shows its menu. Its menu bar takes the host's own items.
	/// </summary>
	public class ObjectExplorerWindow : Form, IObjectExplorerService, IObjectExplorerEventProvider, IServiceProvider
	{
		public readonly TreeView Tree=new TreeView();

		public event NodesChangedEventHandler SelectionChanged;

		internal ObjectExplorerWindow()
		{
			Text="Object Explorer";
			Menu=new MainMenu();
			Tree.Dock=DockStyle.Fill;
			Tree.AfterSelect+=delegate { SelectionChanged?.Invoke(this, new NodesChangedEventArgs()); };
			Tree.NodeMouseClick+=OnNodeMouseClick;
			Controls.Add(Tree);
		}

		/// <summary>
		/// Adds a node under parent, or a server node where parent is null; a node without a
		/// connection of its own shares its parent's.
		/// </summary>
		public ExplorerNode AddNode(ExplorerNode parent, string type, string name, string schema, SqlConnectionStringBuilder connection)
		{
			ExplorerNode node=new ExplorerNode(parent, type, name, schema, connection);
			(parent==null ? Tree.Nodes : parent.Nodes).Add(node);
			return node;
		}

		void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Button!=MouseButtons.Right)
				return;

			Tree.SelectedNode=e.Node;
			ContextMenu menu=new ContextMenu(((MenuHandler)((ExplorerNode)e.Node).GetService(typeof(IMenuHandler))).GetMenuItems());
			menu.Show(Tree, e.Location);
		}

		public void GetSelectedNodes(out int arraySize, out INodeInformation[] nodes)
		{
			nodes=Tree.SelectedNode==null ? new INodeInformation[0] : new INodeInformation[] { (ExplorerNode)Tree.SelectedNode };
			arraySize=nodes.Length;
		}

		object IServiceProvider.GetService(Type serviceType)
		{
			return serviceType==typeof(IObjectExplorerEventProvider) ? this : null;
		}
	}
}
