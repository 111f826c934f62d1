// The start: a short program doing the host application's part for the plug-in. It shows one
// ServerCompareForm, runs its public handlers by name from menus, shows its status items and
// the host's options dialog with the three option pages.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Compare.Server.MSSQL.Wrapper;
using Quest.Toad.Db;
using Quest.Toad.Help;
using Quest.Toad.Plugin;
using Quest.Toad.Plugin.Util;
using Quest.Toad.Settings;

static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		// Both the data directory and the connection are set before HostForm is constructed,
		// because HostForm's field initializer creates the ServerCompareForm.
		Plugin.ApplicationDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ServerCompareHost");
		// Uses Windows authentication to master on the host named by the first argument, or on
		// "first" when no argument is given.
		Plugin.OpenConnection(new ConnectMediator { HostName = args.Length > 0 ? args[0] : "first", Database = "master", WindowsAuthentication = true });
		Application.Run(new HostForm());
	}
}

class HostForm : Form
{
	/// <summary>
	/// Every handler, updater and status read below goes to this one document. The reference is
	/// kept after Close, which is why the updaters and UpdateStatus check IsDisposed.
	/// </summary>
	readonly ServerCompareForm m_doc = new ServerCompareForm();
	readonly StatusStrip m_status = new StatusStrip();
	/// <summary>
	/// Looking the plug-in up by the document's type adds that assembly's images to the shared
	/// PluginAssembly.Images once, and records the offset where they start.
	/// </summary>
	readonly PluginAssembly m_plugin = PluginAssembly.GetPlugin(typeof(ServerCompareForm));

	public HostForm()
	{
		Size = new Size(1000, 700);
		IsMdiContainer = true;
		MenuStrip menu = new MenuStrip();
		// Each Item takes a caption, an optional icon name from the plug-in's icon enum, the click
		// action and the name of its updater; handlers reached only by name go through Call.
		menu.Items.Add(Menu("&File",
			Item("New project", "NewCompare", () => Call("NewProject"), "MenuItemEnabled"),
			Item("Edit project", "ServerCompare", () => Call("EditProject"), "MenuItemEnabled"),
			Item("Open...", null, () => { OpenFileDialog d = new OpenFileDialog { Filter = m_doc.FilterForSave }; if (d.ShowDialog() == DialogResult.OK) m_doc.DoFileOpen(d.FileName); }, null),
			Item("Save", null, () => { if (m_doc.FileName == "") SaveAs(); else m_doc.DoFileSave(m_doc.FileName); }, "CanSaveFile"),
			Item("Save as...", null, SaveAs, "CanSaveFileAs"),
			Item("Print...", null, () => m_doc.DoPrint(true), "CanPrint"),
			Item("Print preview", null, m_doc.DoPrintPreview, "CanPrint"),
			Item("Close", null, m_doc.Close, "CanClose")));
		menu.Items.Add(Menu("&Compare",
			Item("Refresh", "RefreshData", m_doc.DoRefresh, "CanRefresh"),
			Item("Make snapshot", "CreateSnapshot", () => Call("MakeSnapshot"), "RefreshMenuItem"),
			Item("Synchronize", "Synchronize", () => Call("Synchronize"), "SincWizardEnabled"),
			Item("History", "SyncHistory", () => Call("ShowHistory"), "MenuItemEnabled"),
			Item("Options", null, () => Call("ShowOptionsDialog"), "MenuItemEnabled"),
			Item("Equal", "FilterEquals", () => Call("ApplyEqualFilter"), "EqualMenuItem"),
			Item("Different", "FilteNonEquals", () => Call("ApplyDiffFilter"), "DiffMenuItem"),
			Item("Only on first", "FilterMissed", () => Call("ApplyMissFilter"), "MissMenuItem"),
			Item("Only on second", "FilterAdded", () => Call("ApplyAddFilter"), "AddMenuItem")));
		// This dialog is built by the host from the three settings pages, unlike Compare >
		// Options, which calls the document's own ShowOptionsDialog.
		menu.Items.Add(Menu("&Tools", Item("Options...", null, ShowOptions, null)));
		Controls.Add(m_status);
		Controls.Add(menu);
		MainMenuStrip = menu;
		m_doc.MdiParent = this;
		m_doc.WindowState = FormWindowState.Maximized;
		m_doc.Show();
		// Idle fires each time the message queue empties, so the title and status strip are
		// recomputed after each burst of input.
		Application.Idle += (s, e) => UpdateStatus();
	}

	/// <summary>
	/// Looks for a public method with no parameters by exact name; a name matching none leaves
	/// GetMethod returning null, and exceptions from the handler arrive wrapped in
	/// TargetInvocationException.
	/// </summary>
	void Call(string handler) { m_doc.GetType().GetMethod(handler, Type.EmptyTypes).Invoke(m_doc, null); }

	void SaveAs()
	{
		// The document's FilterForSave filters both this dialog and the Open dialog.
		SaveFileDialog d = new SaveFileDialog { Filter = m_doc.FilterForSave };
		if (d.ShowDialog() == DialogResult.OK) m_doc.DoFileSaveAs(d.FileName);
	}

	static ToolStripMenuItem Menu(string caption, params ToolStripMenuItem[] items)
	{
		ToolStripMenuItem menu = new ToolStripMenuItem(caption);
		menu.DropDownItems.AddRange(items);
		// Updaters run only as the drop-down opens, so Enabled and Checked reflect the document at
		// that moment; items with no updater have a null Tag and are skipped.
		menu.DropDownOpening += (s, e) => { foreach (ToolStripMenuItem i in items) if (i.Tag != null) ((Action)i.Tag)(); };
		return menu;
	}

	/// <summary>A menu item running an action; its updater is a handler taking a BarItem or a Can... property.</summary>
	ToolStripMenuItem Item(string caption, string icon, Action run, string updater)
	{
		ToolStripMenuItem item = new ToolStripMenuItem(caption);
		if (icon != null)
			item.Image = PluginAssembly.Images.Images[m_plugin.GetImageIndex((int)Enum.Parse((Type)m_plugin.Extension.GetIconsType(), icon))];
		item.Click += (s, e) => run();
		// A scratch BarButtonItem for the plug-in's updater to write into; its Enabled,
		// ButtonStyle and Down are then copied onto the menu item.
		BarButtonItem bar = new BarButtonItem { Caption = caption };
		// A method taking a BarItem is looked up once here; when none exists, the updater name is
		// read as a bool property by reflection on each opening.
		MethodInfo method = updater == null ? null : m_doc.GetType().GetMethod(updater, new[] { typeof(BarItem) });
		if (updater != null)
			item.Tag = (Action)(() =>
			{
				if (m_doc.IsDisposed) bar.Enabled = false;
				else if (method != null) method.Invoke(m_doc, new object[] { bar });
				else bar.Enabled = (bool)m_doc.GetType().GetProperty(updater).GetValue(m_doc, null);
				item.Enabled = bar.Enabled;
				// A check mark appears only when the updater both set check style and pressed the
				// item.
				item.Checked = bar.ButtonStyle == BarButtonStyle.Check && bar.Down;
			});
		return item;
	}

	void UpdateStatus()
	{
		if (m_doc.IsDisposed) return;
		Text = m_doc.ModuleCaption() + " - " + (m_doc.FileName == "" ? "untitled" : m_doc.FileName) + (m_doc.IsModified ? " *" : "");
		ActionItem[] actions = m_doc.GetActionItems();
		// Skip(Count - 1) keeps only the newest Opened entry (with 3 entries it skips 2) and
		// yields nothing when the list is empty; only the entry's first line is shown, which for
		// an opened script is the editor title.
		string[] texts = m_doc.GetBarItems().Select(b => b.Caption).Concat(Plugin.Opened.Skip(Plugin.Opened.Count - 1).Select(o => o.Split('\n')[0])).ToArray();
		while (m_status.Items.Count < actions.Length + texts.Length) m_status.Items.Add(new ToolStripStatusLabel());
		for (int i = 0; i < actions.Length; i++)
		{
			ToolStripItem label = m_status.Items[i];
			label.Text = actions[i].Caption;
			// ImageList hands out a new bitmap each time: set it only when the index changes, or every idle repaints
			if (!Equals(label.Tag, actions[i].ImageIndex))
			{
				label.Tag = actions[i].ImageIndex;
				label.Image = PluginAssembly.Images.Images[actions[i].ImageIndex];
			}
		}
		for (int i = 0; i < texts.Length; i++) m_status.Items[actions.Length + i].Text = texts[i];
	}

	void ShowOptions()
	{
		Control[] pages = { new ServerCompareSettingsGeneral(), new ServerCompareSettingsCompare(), new ServerCompareSettingsObjects() };
		TabControl tabs = new TabControl { Dock = DockStyle.Fill };
		foreach (Control page in pages)
		{
			// Each page must implement IConfigControl for its caption and IHelpContext for F1, or
			// the cast throws.
			TabPage tab = new TabPage(((IConfigControl)page).Caption);
			page.Dock = DockStyle.Fill;
			tab.Controls.Add(page);
			tabs.TabPages.Add(tab);
		}
		// KeyPreview lets the dialog see F1 before the focused control inside a page does.
		using (Form dialog = new Form { Text = "Options", Size = new Size(640, 480), KeyPreview = true })
		{
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			dialog.Controls.AddRange(new Control[] { tabs, ok });
			dialog.AcceptButton = ok;
			dialog.KeyDown += (s, e) =>
			{
				IHelpContext help = (IHelpContext)pages[tabs.SelectedIndex];
				// The page gets the first chance at help; only when InvokeContextHelp returns
				// false does the host open the page's topic itself.
				if (e.KeyCode == Keys.F1 && !help.InvokeContextHelp()) Plugin.ShowTopic(help.HelpContext(), help.HelpFile(), true);
			};
			// Pages save only on OK; closing the dialog any other way discards their edits.
			if (dialog.ShowDialog(this) == DialogResult.OK)
				foreach (IConfigControl page in pages) page.SaveConfig();
		}
	}
}
