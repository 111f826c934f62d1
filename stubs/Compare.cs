// Stand-in for the server compare tool (Quest.Compare.Server.MSSQL.*, Quest.DBAdmin.CnS.Common)
// and for SQL Server itself: a server named N is the text file N.txt in the folder that the
// environment variable SERVER_COMPARE_SERVERS names, one object a line: "<type>/<name>: <definition>".
// Only the members the wrapper calls. Not the real tool.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Compare.Server.MSSQL.UI.Dialogs;
using Quest.DBAdmin.CnS.Common;

namespace Quest.DBAdmin.CnS.Common
{
	[Flags] public enum FilterOptions { Equals = 1, NotEquals = 2, MissedItems = 4, AddedItems = 8 }
	public enum CnsControlAction { Refresh, Save, OpenSynchronizeForm }
	public class HelpEventArgsAdv : EventArgs { public string HelpPageID; }
	public delegate void HelpEventHandlerAdv(object sender, HelpEventArgsAdv e);
}

namespace Quest.Compare.Server.MSSQL
{
	/// <summary>The compare options: the default project's are the ones in force, and a project opened from a file brings its own.</summary>
	public class Options
	{
		public bool ConnectOnStartup, IgnoreCase;
		public string Types = "Login,Job,LinkedServer";
	}

	public class Project
	{
		public string First = "", Second = "";
		public FilterOptions Filter = FilterOptions.Equals | FilterOptions.NotEquals | FilterOptions.MissedItems | FilterOptions.AddedItems;
		public Options Options = new Options();

		public void Save(string file)
		{
			File.WriteAllLines(file, new[] { "First=" + First, "Second=" + Second, "Filter=" + (int)Filter,
				"ConnectOnStartup=" + Options.ConnectOnStartup, "IgnoreCase=" + Options.IgnoreCase, "Types=" + Options.Types });
		}

		public static Project Load(string file)
		{
			Dictionary<string, string> v = File.ReadAllLines(file).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
			return new Project { First = v["First"], Second = v["Second"], Filter = (FilterOptions)int.Parse(v["Filter"]),
				Options = new Options { ConnectOnStartup = bool.Parse(v["ConnectOnStartup"]), IgnoreCase = bool.Parse(v["IgnoreCase"]), Types = v["Types"] } };
		}

		public void SaveAsDefault()
		{
			Directory.CreateDirectory(Settings.ApplicationDataRoot);
			Save(Settings.DefaultProjectFile);
		}
	}

	public static class Settings
	{
		public const string AppName = "Server Compare for SQL Server";
		public static string ApplicationDataRoot;
		static Project s_project;
		internal static string DefaultProjectFile => Path.Combine(ApplicationDataRoot, "default.SSprj");
		public static Project Project => s_project ?? (s_project = File.Exists(DefaultProjectFile) ? Project.Load(DefaultProjectFile) : new Project());
		public static bool ConnectOnStartup => Project.Options.ConnectOnStartup;
	}
}

namespace Quest.Compare.Server.MSSQL.UI
{
	public class ConnectionInfo
	{
		readonly SqlConnectionStringBuilder b;
		public ConnectionInfo(string connectionString) { b = new SqlConnectionStringBuilder(connectionString); }
		public string Server => b.DataSource;
		public string Database => b.InitialCatalog;
		public string Login => b.UserID;
		public string Password => b.Password;
		public bool NTAuth => b.IntegratedSecurity;
	}

	public class ScriptGeneratedEventArgs : EventArgs { public string Script; public ConnectionInfo TargetConnection; }
	public delegate void ScriptGeneratedEventHandler(object sender, ScriptGeneratedEventArgs e);

	/// <summary>A server's objects ("type/name" to definition), read from its file.</summary>
	public class ServerData
	{
		public readonly Dictionary<string, string> Objects = new Dictionary<string, string>();
		public readonly string Name;
		public bool HasError;

		public ServerData(string server)
		{
			Name = server;
			try
			{
				string dir = Environment.GetEnvironmentVariable("SERVER_COMPARE_SERVERS") ?? ".";
				foreach (string line in File.ReadAllLines(Path.Combine(dir, server + ".txt")))
				{
					int colon = line.IndexOf(": ");
					if (colon > 0) Objects[line.Substring(0, colon)] = line.Substring(colon + 2);
				}
			}
			catch (Exception) { HasError = true; }
		}
	}

	public class CompareData { public ServerData FirstServer, SecondServer; }

	public class ServersCompareControl : UserControl
	{
		public BarItem m_lblOperation = new BarItem(), m_lblServerFirst = new BarItem(), m_lblServerSecond = new BarItem();
		public event ScriptGeneratedEventHandler ScriptGenerated;
		public event HelpEventHandlerAdv HelpActivated;
		public event EventHandler InvalidateActions, ProjectModified;
		public CompareData Data;
		Project m_project = new Project();
		bool m_modified;
		readonly ListView m_list = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };

		public ServersCompareControl()
		{
			foreach (string column in new[] { "Type", "Name", "State" }) m_list.Columns.Add(column, 160);
			Controls.Add(m_list);
		}

		public ServerData FirstServer => Data?.FirstServer;
		public ServerData SecondServer => Data?.SecondServer;
		public string FirstServerName => FirstServer?.Name;
		public string SecondServerName => SecondServer?.Name;
		public FilterOptions Filter { get => m_project.Filter; set => m_project.Filter = value; }
		public bool IsProjectModified => m_modified;

		void SetModified(bool modified)
		{
			m_modified = modified;
			ProjectModified?.Invoke(this, EventArgs.Empty);
		}

		public void InitPlugin()
		{
			m_project.Filter = Settings.Project.Filter;
			m_lblOperation.Caption = "Ready";
		}

		/// <summary>Every object of the selected types with its state, first server against second.</summary>
		public List<KeyValuePair<string, FilterOptions>> Compare()
		{
			List<KeyValuePair<string, FilterOptions>> result = new List<KeyValuePair<string, FilterOptions>>();
			if (FirstServer == null || SecondServer == null) return result;
			Dictionary<string, string> a = FirstServer.Objects, b = SecondServer.Objects;
			string[] types = Settings.Project.Options.Types.Split(',');
			foreach (string key in a.Keys.Union(b.Keys).Where(k => types.Contains(k.Split('/')[0])).OrderBy(k => k))
				result.Add(new KeyValuePair<string, FilterOptions>(key, !b.ContainsKey(key) ? FilterOptions.MissedItems
					: !a.ContainsKey(key) ? FilterOptions.AddedItems
					: string.Equals(a[key], b[key], Settings.Project.Options.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)
					? FilterOptions.Equals : FilterOptions.NotEquals));
			return result;
		}

		public void RefreshView()
		{
			m_list.Items.Clear();
			foreach (KeyValuePair<string, FilterOptions> item in Compare().Where(i => (i.Value & Filter) != 0))
				m_list.Items.Add(new ListViewItem(item.Key.Split(new[] { '/' }, 2).Concat(new[] { item.Value.ToString() }).ToArray()));
		}

		public void RefreshData()
		{
			Data = new CompareData { FirstServer = new ServerData(new ConnectionInfo(m_project.First).Server),
				SecondServer = new ServerData(new ConnectionInfo(m_project.Second).Server) };
			m_lblServerFirst.Caption = FirstServerName;
			m_lblServerSecond.Caption = SecondServerName;
			Operation("Refreshed");
			SetModified(true);
			RefreshView();
		}

		void Operation(string caption)
		{
			m_lblOperation.Caption = caption;
			InvalidateActions?.Invoke(this, EventArgs.Empty);
		}

		public bool GetActionEnabled(CnsControlAction action)
		{
			if (action == CnsControlAction.OpenSynchronizeForm)
				return Compare().Any(i => i.Value != FilterOptions.Equals);
			return m_project.First != "" && m_project.Second != "";
		}

		static DialogResult ShowDialog(string title, Control content)
		{
			using (Form form = new Form { Text = title, Size = new Size(520, 360) })
			{
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
				content.Dock = DockStyle.Fill;
				form.Controls.AddRange(new[] { content, ok, cancel });
				form.AcceptButton = ok; form.CancelButton = cancel;
				return form.ShowDialog();
			}
		}

		/// <summary>Asks for the two servers' connection strings.</summary>
		public bool EditProject()
		{
			TextBox first = new TextBox { Text = m_project.First, Dock = DockStyle.Top }, second = new TextBox { Text = m_project.Second, Dock = DockStyle.Top };
			Panel panel = new Panel();
			panel.Controls.AddRange(new Control[] { second, new Label { Text = "Second server (connection string)", Dock = DockStyle.Top },
				first, new Label { Text = "First server (connection string)", Dock = DockStyle.Top } });
			if (ShowDialog("Server Compare Project", panel) != DialogResult.OK || (first.Text == m_project.First && second.Text == m_project.Second))
				return false;
			m_project.First = first.Text; m_project.Second = second.Text;
			RefreshData();
			return true;
		}

		public void MakeSnapshot()
		{
			string dir = Path.Combine(Settings.ApplicationDataRoot, "Snapshots");
			Directory.CreateDirectory(dir);
			File.WriteAllLines(Path.Combine(dir, FirstServerName + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".txt"),
				FirstServer.Objects.Select(o => o.Key + ": " + o.Value));
			Operation("Snapshot made");
		}

		string HistoryFile => Path.Combine(Settings.ApplicationDataRoot, "history.txt");

		/// <summary>Scripts the changes that make the second server like the first.</summary>
		public void Synchronize()
		{
			Dictionary<string, string> a = FirstServer.Objects;
			string[] script = Compare().Where(i => i.Value != FilterOptions.Equals).Select(i =>
			{
				string[] key = i.Key.Split(new[] { '/' }, 2);
				return i.Value == FilterOptions.AddedItems ? "DROP " + key[0] + " [" + key[1] + "]"
					: (i.Value == FilterOptions.MissedItems ? "CREATE " : "ALTER ") + key[0] + " [" + key[1] + "] " + a[i.Key];
			}).ToArray();
			Directory.CreateDirectory(Settings.ApplicationDataRoot);
			File.AppendAllText(HistoryFile, DateTime.Now + " " + FirstServerName + " -> " + SecondServerName + ": " + script.Length + " statements" + Environment.NewLine);
			Operation("Synchronized");
			ScriptGenerated?.Invoke(this, new ScriptGeneratedEventArgs { Script = string.Join(Environment.NewLine, script), TargetConnection = new ConnectionInfo(m_project.Second) });
		}

		public void ShowSynchronizeHistory()
		{
			ShowDialog("Synchronization History", new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both,
				Text = File.Exists(HistoryFile) ? File.ReadAllText(HistoryFile) : "" });
		}

		public void ShowOptionsDialog()
		{
			OptionsGeneral general = new OptionsGeneral();
			OptionCompare compare = new OptionCompare();
			OptionObjects objects = new OptionObjects();
			FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown };
			panel.Controls.AddRange(new Control[] { general, compare, objects });
			if (ShowDialog("Options", panel) != DialogResult.OK) return;
			general.Save(); compare.Save(); objects.Save();
			Settings.Project.SaveAsDefault();
			RefreshView();
		}

		public void SaveProject(string file)
		{
			m_project.Options = Settings.Project.Options;
			m_project.Save(file);
			SetModified(false);
		}

		public void OpenProject(string file)
		{
			m_project = Project.Load(file);
			Settings.Project.Options = m_project.Options;
			RefreshData();
			SetModified(false);
		}

		PrintDocument CreatePrintDocument()
		{
			PrintDocument doc = new PrintDocument { DocumentName = Settings.AppName };
			doc.PrintPage += (s, e) =>
			{
				float y = e.MarginBounds.Top;
				foreach (ListViewItem item in m_list.Items)
				{
					e.Graphics.DrawString(string.Join("    ", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(i => i.Text)), Font, Brushes.Black, e.MarginBounds.Left, y);
					y += Font.GetHeight(e.Graphics);
				}
			};
			return doc;
		}

		public void Print(bool prompt)
		{
			PrintDocument doc = CreatePrintDocument();
			if (!prompt || new PrintDialog { Document = doc }.ShowDialog() == DialogResult.OK)
				doc.Print();
		}

		public void PrintPreview() { new PrintPreviewDialog { Document = CreatePrintDocument() }.ShowDialog(); }

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData != Keys.F1 || HelpActivated == null) return base.ProcessCmdKey(ref msg, keyData);
			HelpActivated(this, new HelpEventArgsAdv { HelpPageID = "/Server_Compare/server_compare_window.htm" });
			return true;
		}
	}
}

namespace Quest.Compare.Server.MSSQL.UI.Dialogs
{
	/// <summary>Base of the option controls: each shows and saves values of the default project.</summary>
	public class OptionControl : UserControl
	{
		public bool InToad { get; set; }
		protected readonly Label m_title = new Label { Dock = DockStyle.Top, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
		protected OptionControl(string title) { m_title.Text = title; Size = new Size(300, 90); }
		protected CheckBox Add(string text, bool value)
		{
			CheckBox box = new CheckBox { Text = text, Checked = value, Dock = DockStyle.Top, AutoSize = true };
			Controls.Add(box);
			return box;
		}
	}

	public class OptionsGeneral : OptionControl
	{
		readonly CheckBox m_connect;
		public OptionsGeneral() : base("General")
		{
			m_connect = Add("Connect on startup", Settings.Project.Options.ConnectOnStartup);
			Controls.Add(m_title);
		}
		public void HideTitle() { m_title.Visible = false; }
		public void Save() { Settings.Project.Options.ConnectOnStartup = m_connect.Checked; }
	}

	public class OptionCompare : OptionControl
	{
		readonly CheckBox m_ignoreCase;
		public OptionCompare() : base("Compare")
		{
			m_ignoreCase = Add("Ignore case when comparing definitions", Settings.Project.Options.IgnoreCase);
			Controls.Add(m_title);
		}
		public void Save() { Settings.Project.Options.IgnoreCase = m_ignoreCase.Checked; }
	}

	public class OptionObjects : OptionControl
	{
		readonly CheckBox[] m_types;
		public OptionObjects() : base("Objects")
		{
			string[] selected = Settings.Project.Options.Types.Split(',');
			m_types = new[] { "LinkedServer", "Job", "Login" }.Select(t => Add(t, selected.Contains(t))).ToArray();
			Controls.Add(m_title);
		}
		public void Save() { Settings.Project.Options.Types = string.Join(",", m_types.Where(b => b.Checked).Select(b => b.Text)); }
	}
}
