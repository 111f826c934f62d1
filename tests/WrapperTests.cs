/*
 * Drives ServerCompareForm directly against the stub servers. The static constructor writes two
 * server files into a temporary folder, points SERVER_COMPARE_SERVERS and the plug-in data
 * directory there, and opens a Windows connection to "a" before any test runs. Project writes a
 * project file in the key=value form that the stub's Project.Load reads, and Open loads it into a
 * new form. Answer replies to the next modal dialog from a timer, so calls that block in
 * ShowDialog can return. Results are read from Plugin.Opened, Plugin.CurrentConnection,
 * action-item captions and files under the data folder; because these, the environment variable
 * and the settings are process-wide, the assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Compare.Server.MSSQL.Wrapper;
using Quest.Toad.Db;
using Quest.Toad.Plugin;
using Quest.Toad.Plugin.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WrapperTests
{
	/// <summary>
	/// A fresh folder name per run keeps snapshots, history and default projects from earlier runs
	/// out of the recursive searches below.
	/// </summary>
	static readonly string Dir = Path.Combine(Path.GetTempPath(), "wrapper-tests-" + Guid.NewGuid().ToString("N"));

	static WrapperTests()
	{
		Directory.CreateDirectory(Dir);
		// Login/x differs from b only in case, Login/y is identical, Job/j exists only on a and
		// Job/k only on b, so with types Login,Job each of the four states occurs once.
		File.WriteAllText(Path.Combine(Dir, "a.txt"), "Login/x: one\nLogin/y: same\nJob/j: first only\n");
		File.WriteAllText(Path.Combine(Dir, "b.txt"), "Login/x: ONE\nLogin/y: same\nJob/k: second only\n");
		Environment.SetEnvironmentVariable("SERVER_COMPARE_SERVERS", Dir);
		Plugin.ApplicationDataDirectory = Dir;
		Plugin.OpenConnection(new ConnectMediator { HostName = "a", Database = "master", WindowsAuthentication = true });
	}

	static string Project(string first, string second)
	{
		string file = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".SSprj");
		// Filter=15 is all four flags (1+2+4+8). Only a second server named "b" gets a SQL login
		// (sa/pw); every other server uses integrated security, which the Synchronize test relies
		// on.
		File.WriteAllText(file, "First=Data Source=" + first + ";Initial Catalog=master;Integrated Security=True\nSecond=Data Source=" + second
			+ ";Initial Catalog=master" + (second == "b" ? ";User ID=sa;Password=pw" : ";Integrated Security=True") + "\nFilter=15\nConnectOnStartup=False\nIgnoreCase=False\nTypes=Login,Job\n");
		return file;
	}

	static ServerCompareForm Open(string first = "a", string second = "b")
	{
		ServerCompareForm form = new ServerCompareForm();
		form.DoFileOpen(Project(first, second));
		return form;
	}

	/// <summary>Runs answer on the next modal dialog; returns whether one was shown.</summary>
	static Func<bool> Answer(Action<Form> answer)
	{
		bool shown = false;
		// A Windows Forms timer ticks on the UI thread, and it keeps ticking inside the modal loop
		// of ShowDialog, so it can find and answer the dialog that the call under test is waiting
		// on.
		Timer timer = new Timer { Interval = 100 };
		timer.Tick += (s, e) =>
		{
			Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
			if (dialog == null) return;
			timer.Stop();
			shown = true;
			answer(dialog);
		};
		timer.Start();
		// Calling the returned function stops the timer, so a dialog that never appeared does not
		// swallow a later test's dialog.
		return () => { timer.Stop(); return shown; };
	}

	static string[] Captions(ServerCompareForm form) { return ((IActionItemPublisher)form).GetActionItems().Select(i => i.Caption).ToArray(); }

	[Fact]
	public void DocumentSetsDataRootAndRegistersItsControlUntilClosedOrDisposed()
	{
		// The data root is expected to sit at Plugins\SqlServer\Compare\Server under the plug-in
		// data directory set in the static constructor.
		Assert.Equal(Dir + @"\Plugins\SqlServer\Compare\Server", Quest.Compare.Server.MSSQL.Settings.ApplicationDataRoot);
		int before = Settings.Controls.Count;
		ServerCompareForm closed = new ServerCompareForm(), disposed = new ServerCompareForm();
		// Each new form must register one control, and both Close and Dispose must remove it
		// again.
		Assert.Equal(before + 2, Settings.Controls.Count);
		closed.Show();
		closed.Close();
		disposed.Dispose();
		Assert.Equal(before, Settings.Controls.Count);
	}

	[Fact]
	public void ProjectEditorOkLoadsBothServersAndCancelChangesNothing()
	{
		ServerCompareForm form = new ServerCompareForm();
		// A cancelled project dialog must leave the form unmodified and with no project.
		Answer(f => f.DialogResult = DialogResult.Cancel);
		form.NewProject();
		Assert.False(form.IsModified);
		Assert.False(form.IsProjectLoaded);
		Answer(f =>
		{
			// The stub's panel adds the second server's box before the first's, so boxes[1] is the
			// first server and boxes[0] the second.
			TextBox[] boxes = f.Controls.OfType<Panel>().Single().Controls.OfType<TextBox>().ToArray();
			boxes[1].Text = "Data Source=a;Integrated Security=True";
			boxes[0].Text = "Data Source=b;Integrated Security=True";
			f.DialogResult = DialogResult.OK;
		});
		form.EditProject();
		Assert.True(form.IsModified);
		Assert.True(form.IsProjectLoaded);
		// Status items list the target (second server) before the source, hence b then a.
		Assert.Equal(new[] { "b", "a" }, Captions(form));
	}

	[Fact]
	public void SaveAsWritesAProjectThatOpensToTheSameServers()
	{
		// Opened with b as first server, so after the save and reopen the captions read a (second)
		// then b (first).
		ServerCompareForm form = Open("b", "a");
		Assert.True(form.IsProjectLoaded);
		form.DoRefresh();
		string file = Path.Combine(Dir, "saved.SSprj");
		form.DoFileSaveAs(file);
		Assert.Equal(file, form.FileName);
		Assert.False(form.IsModified);
		ServerCompareForm reopened = new ServerCompareForm();
		reopened.DoFileOpen(file);
		Assert.Equal(file, reopened.FileName);
		Assert.Equal(new[] { "a", "b" }, Captions(reopened));
		Assert.EndsWith("Project Files (*.SSprj)|*.SSprj", form.FilterForSave);
	}

	[Fact]
	public void RefreshMarksModifiedAndIsEnabledOnlyWithAProject()
	{
		BarItem item = new BarItem();
		ServerCompareForm empty = new ServerCompareForm();
		// With no project loaded, both CanRefresh and the refresh updater must report disabled.
		empty.RefreshMenuItem(item);
		Assert.False(empty.CanRefresh || item.Enabled);
		ServerCompareForm form = Open();
		Assert.False(form.IsModified);
		form.DoRefresh();
		Assert.True(form.IsModified);
		form.RefreshMenuItem(item);
		Assert.True(form.CanRefresh && item.Enabled);
	}

	[Fact]
	public void EachFilterTogglesOnlyItsOwnBitAndItsItemShowsIt()
	{
		ServerCompareForm form = Open();
		var filters = new (Action apply, Action<BarItem> update)[] { (form.ApplyEqualFilter, form.EqualMenuItem),
			(form.ApplyDiffFilter, form.DiffMenuItem), (form.ApplyMissFilter, form.MissMenuItem), (form.ApplyAddFilter, form.AddMenuItem) };
		BarButtonItem[] items = filters.Select(_ => new BarButtonItem()).ToArray();
		// Builds one digit per filter in the order Equal, Diff, Miss, Add, 1 meaning the item is
		// pressed; for example "1001" means only Equal and Add are on.
		Func<string> downs = () => string.Concat(filters.Select((f, i) => { f.update(items[i]); return items[i].Down ? "1" : "0"; }));
		Assert.Equal("1111", downs());
		Assert.All(items, i => Assert.Equal(BarButtonStyle.Check, i.ButtonStyle));
		// From all four on, toggling Diff and Miss clears just those two bits; Equal is then
		// toggled off and back on.
		filters[1].apply(); filters[2].apply();
		Assert.Equal("1001", downs());
		filters[0].apply();
		Assert.Equal("0001", downs());
		filters[0].apply();
		Assert.Equal("1001", downs());
		ServerCompareForm empty = new ServerCompareForm();
		empty.EqualMenuItem(items[0]);
		Assert.False(items[0].Enabled || items[0].Down);
	}

	[Fact]
	public void SnapshotHoldsTheFirstServersObjects()
	{
		Open().MakeSnapshot();
		// The snapshot lies in a subfolder of the data root and is named after the first server
		// plus a timestamp. Lines are sorted before comparing because the stub writes them in
		// dictionary order.
		string snapshot = Directory.GetFiles(Dir, "a_*.txt", SearchOption.AllDirectories).Single();
		Assert.Equal(File.ReadAllLines(Path.Combine(Dir, "a.txt")).OrderBy(l => l), File.ReadAllLines(snapshot).OrderBy(l => l));
	}

	[Fact]
	public void SynchronizeOpensTheScriptOnANewConnectionOnlyWhenTheTargetDiffers()
	{
		ServerCompareForm form = Open();
		// With the current connection cleared, Synchronize must open a new one to the target b
		// with its SQL login, and the script must drop Job/k, which exists only on b.
		Plugin.CurrentConnection = null;
		form.Synchronize();
		Assert.Contains("DROP Job [k]", Plugin.Opened.Last());
		ConnectMediator target = (ConnectMediator)Plugin.CurrentConnection;
		Assert.Equal(new[] { "b", "sa", "pw" }, new[] { target.HostName, target.UserName, target.Password });
		form.Synchronize();
		// A second run against the same target must keep the existing connection object.
		Assert.Same(target, Plugin.CurrentConnection);
		Open("a", "a").Synchronize();
		target = (ConnectMediator)Plugin.CurrentConnection;
		Assert.True(target.WindowsAuthentication && target.UserName == null && target.Password == null);
	}

	[Fact]
	public void PrintingNeedsAProject()
	{
		ServerCompareForm empty = new ServerCompareForm();
		// The empty form must show neither a print dialog nor a preview, so Answer must never see
		// a modal form.
		Func<bool> shown = Answer(f => f.Close());
		empty.DoPrint(true);
		empty.DoPrintPreview();
		Assert.False(empty.CanPrint || shown());
		ServerCompareForm form = Open();
		Assert.True(form.CanPrint);
		shown = Answer(f => f.Close());
		form.DoPrintPreview();
		Assert.True(shown());
	}

	[Fact]
	public void StatusItemsListTargetThenSourceWithTheirIcons()
	{
		// GetPlugin caches one instance per assembly, so its offset is the one the form's icons
		// use.
		PluginAssembly plugin = PluginAssembly.GetPlugin(typeof(ServerImages));
		ActionItem[] items = ((IActionItemPublisher)new ServerCompareForm()).GetActionItems();
		Assert.Equal(new[] { "Not connected", "Not connected" }, items.Select(i => i.Caption));
		Assert.Equal(new[] { plugin.GetImageIndex((int)ServerImages.Icons.ServerSecond), plugin.GetImageIndex((int)ServerImages.Icons.ServerFirst) },
			items.Select(i => i.ImageIndex));
		// No missing.txt exists, so the first server loads with an error and must get the error
		// icon.
		items = Open("missing", "b").GetActionItems();
		Assert.Equal(new[] { "b", "missing" }, items.Select(i => i.Caption));
		Assert.Equal(plugin.GetImageIndex((int)ServerImages.Icons.ServerFirstError), items[1].ImageIndex);
		Assert.Equal(plugin.GetImageIndex((int)ServerImages.Icons.ServerSecond), items[0].ImageIndex);
	}

	[Fact]
	public void HelpTopicLosesItsLeadingSlashes()
	{
		ServerCompareForm form = new ServerCompareForm();
		// Reads the private field of the compare control and the delegate behind its field-like
		// HelpActivated event, then raises it as the control itself would.
		object control = typeof(ServerCompareForm).GetField("m_cServerCompare", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		Delegate help = (Delegate)control.GetType().GetField("HelpActivated", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
		help.DynamicInvoke(control, new Quest.DBAdmin.CnS.Common.HelpEventArgsAdv { HelpPageID = "//Server_Compare/page.htm" });
		// The stub ShowTopic records "Help file::topic", so the expected entry shows the help file
		// and the topic with both leading slashes removed.
		Assert.Equal("Help TS30.chm::Server_Compare/page.htm", Plugin.Opened.Last());
	}

	[Fact]
	public void OptionPageSavesItsValueAsDefaultAndRefreshesEveryDocument()
	{
		ServerCompareForm[] forms = { Open(), Open() };
		// Counts the list rows of both forms together.
		Func<int> rows = () => forms.Sum(f => f.Controls[0].Controls.OfType<ListView>().Single().Items.Count);
		foreach (ServerCompareForm form in forms) form.ApplyEqualFilter();
		// With Equals toggled off, each form shows j, k and x, 3 rows each, 6 in all.
		Assert.Equal(6, rows());
		ServerCompareSettingsCompare page = new ServerCompareSettingsCompare();
		page.Controls[0].Controls.OfType<CheckBox>().Single(c => c.Text.StartsWith("Ignore case")).Checked = true;
		page.SaveConfig();
		// Ignoring case makes Login/x equal, so it is hidden as well and each form drops to 2
		// rows, 4 in all; both forms refresh from the one page's save.
		Assert.Equal(4, rows());
		Assert.Contains("IgnoreCase=True", File.ReadAllText(Directory.GetFiles(Dir, "default.SSprj", SearchOption.AllDirectories).Single()));
		// Assert.Throws matches the exact type, so each Caption setter must throw Exception
		// itself, not a subclass.
		Assert.Throws<Exception>(() => page.Caption = "x");
		Assert.Throws<Exception>(() => new ServerCompareSettingsGeneral().Caption = "x");
		Assert.Throws<Exception>(() => new ServerCompareSettingsObjects().Caption = "x");
	}

	[Fact]
	public void ImageListHoldsTheFifteenIcons()
	{
		ServerImages images = new ServerImages();
		Assert.Equal(15, images.GetImageList().Images.Count);
		Assert.Equal(typeof(ServerImages.Icons), images.GetIconsType());
	}
}
