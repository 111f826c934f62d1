// Stand-in for the host application (the Quest.Toad.* types) that loads the plug-in: only the
// members the wrapper calls, doing the host's part in a plain way. Not the real host.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Toad.Db;
using Quest.Toad.Util;

namespace Quest.Toad.Util
{
	public class HelpTopicProvider
	{
		public readonly Dictionary<Control, string> Files = new Dictionary<Control, string>(), Topics = new Dictionary<Control, string>();
		public void SetHelpFile(Control control, string file) { Files[control] = file; }
		public void SetHelpTopic(Control control, string topic) { Topics[control] = topic; }
	}
}

namespace Quest.Toad.Gui
{
	public class DocumentForm : Form
	{
		protected HelpTopicProvider helpTopicProvider = new HelpTopicProvider();
		public string FileName { get; set; }
		public virtual bool IsModified { get; set; }
		public virtual string ModuleCaption() { return Text; }
		public virtual bool CanPrint { get; set; }
		public virtual void DoPrint(bool prompt) { }
		public virtual void DoPrintPreview() { }
		public virtual PrintDocument GetPrintDocument() { return null; }
		public virtual bool CanClose { get { return true; } }
		public virtual bool CanSaveFileAs { get; set; }
		public virtual void DoFileSaveAs(string file) { }
		public virtual void DoFileOpen(string file) { }
		public virtual bool CanRefresh { get { return false; } }
		public virtual void DoRefresh() { }
		public virtual bool Passthrough { get { return false; } }
		public virtual string FilterForSave { get { return "All Files (*.*)|*.*"; } }
		public virtual bool CanSaveFile { get { return false; } }
		public virtual void DoFileSave(string file) { }
	}
}

namespace Quest.Toad.Help
{
	public interface IHelpContext
	{
		string HelpContext();
		string HelpFile();
		bool InvokeContextHelp();
	}
}

namespace Quest.Toad.Settings
{
	public interface IConfigControl
	{
		string Caption { get; set; }
		void SaveConfig();
		string GetToolTip(Control control);
	}
}

namespace Quest.Toad.Db
{
	public interface IConnection { }

	public interface IConnectMediator
	{
		bool SavePassword { get; set; }
		bool WindowsAuthentication { get; set; }
		string HostName { get; set; }
		string Database { get; set; }
		string UserName { get; set; }
		string Password { get; set; }
	}

	/// <summary>The connection fields the host asks for; a connection is opened from them.</summary>
	public class ConnectMediator : IConnectMediator
	{
		public bool SavePassword { get; set; }
		public bool WindowsAuthentication { get; set; }
		public string HostName { get; set; }
		public string Database { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public override string ToString() { return HostName + "/" + Database + " (" + (WindowsAuthentication ? "Windows" : UserName) + ")"; }
	}

	/// <summary>An open connection: it equals any mediator or connection naming the same server, database, authentication and user.</summary>
	public class Connection : ConnectMediator, IConnection
	{
		public override bool Equals(object obj)
		{
			IConnectMediator m = obj as IConnectMediator;
			return m != null && m.HostName == HostName && m.Database == Database
				&& m.WindowsAuthentication == WindowsAuthentication && m.UserName == UserName;
		}
		public override int GetHashCode() { return (HostName ?? "").GetHashCode(); }
	}
}

namespace Quest.Toad.Plugin.Util
{
	public static class Plugin
	{
		public static string ApplicationDataDirectory;
		public static IConnection CurrentConnection;
		/// <summary>What the host was asked to open (scripts, help topics), newest last.</summary>
		public static readonly List<string> Opened = new List<string>();

		public static IConnectMediator CreateConnectionMediator(string provider) { return new ConnectMediator(); }

		public static IConnection OpenConnection(IConnectMediator m)
		{
			CurrentConnection = new Connection { SavePassword = m.SavePassword, WindowsAuthentication = m.WindowsAuthentication,
				HostName = m.HostName, Database = m.Database, UserName = m.UserName, Password = m.Password };
			return CurrentConnection;
		}

		public static void OpenScriptInEditor(string script, IConnection connection)
		{
			string title = "Editor - " + (connection ?? CurrentConnection);
			Opened.Add(title + Environment.NewLine + script);
			Form editor = new Form { Text = title, Size = new Size(600, 400) };
			editor.Controls.Add(new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = script });
			editor.Show();
		}

		/// <summary>No help viewer exists here: the request is only recorded.</summary>
		public static void ShowTopic(string topic, string file, bool focus) { Opened.Add("Help " + file + "::" + topic); }
	}
}

namespace Quest.Toad.Plugin
{
	public interface IItemPublisher
	{
		BarItem[] GetBarItems();
		void RemovedItems(BarItem[] items);
	}

	public interface IActionItemPublisher
	{
		ActionItem[] GetActionItems();
		void RemovedActionItems(ActionItem[] items);
	}

	public interface IAssemblyExtension
	{
		object GetIconsType();
		ImageList GetImageList();
	}

	public enum ActionItemTypeEnum { StatusText }
	public enum ActionItemDisplayEnum { Text, ImageAndText }

	public class ActionItem
	{
		public ActionItem(ActionItemTypeEnum type, int imageIndex, string caption) { Type = type; ImageIndex = imageIndex; Caption = caption; }
		public ActionItemTypeEnum Type;
		public int ImageIndex, Width;
		public string Caption;
		public ActionItemDisplayEnum Display;
	}

	/// <summary>A loaded plug-in assembly: its images are added to the host's list on first use.</summary>
	public class PluginAssembly
	{
		public static readonly ImageList Images = new ImageList { ImageSize = new Size(16, 16) };
		static readonly Dictionary<Assembly, PluginAssembly> s_plugins = new Dictionary<Assembly, PluginAssembly>();
		public IAssemblyExtension Extension;
		int m_offset;

		public static PluginAssembly GetPlugin(Type type)
		{
			PluginAssembly p;
			if (!s_plugins.TryGetValue(type.Assembly, out p))
			{
				p = new PluginAssembly { m_offset = Images.Images.Count };
				foreach (Type t in type.Assembly.GetTypes())
					if (typeof(IAssemblyExtension).IsAssignableFrom(t) && !t.IsAbstract)
						p.Extension = (IAssemblyExtension)Activator.CreateInstance(t);
				foreach (Image image in p.Extension.GetImageList().Images)
					Images.Images.Add(image);
				s_plugins[type.Assembly] = p;
			}
			return p;
		}

		public int GetImageIndex(int index) { return m_offset + index; }
	}
}

namespace DevExpress.XtraBars
{
	public enum BarButtonStyle { Default, Check }
	public enum BarItemPaintStyle { Standard, CaptionGlyph }
	/// <summary>
	/// Caption and Enabled are plain fields in this stub, so changing them notifies nothing; in
	/// DevExpress, BarItem is a Component whose property setters update the links that display the
	/// item.
	/// </summary>
	public class BarItem
	{
		public string Caption;
		public bool Enabled = true;
	}
	public class BarButtonItem : BarItem
	{
		public BarButtonStyle ButtonStyle;
		/// <summary>
		/// Down is a plain field here and changing it raises nothing, whereas DevExpress's
		/// BarButtonItem raises DownChanged when Down changes.
		/// </summary>
		public bool Down;
		public BarItemPaintStyle PaintStyle;
	}
}
