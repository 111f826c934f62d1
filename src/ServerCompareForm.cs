/*
 * Hosts one server-comparison control inside a document window and passes the host's menu,
 * toolbar, status bar, file, print and help requests on to it. The constructor gets the control
 * from the shared Settings registry, wires its events and docks it. Closing or disposing the form
 * removes the control from that registry again. Each filter toggle flips one FilterOptions bit and
 * redraws, and the menu-state callbacks read the same bits back to show pressed check buttons. The
 * modified state is read from the control; save, refresh and synchronize set or clear it, and the
 * status bar items are built once and updated whenever the control invalidates its actions.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quest.Toad.Gui;
using Quest.Toad.Plugin;
using DevExpress.XtraBars;
using System.Drawing.Printing;
using Quest.Toad.Db;
using Quest.Compare.Server.MSSQL.UI;
using Quest.DBAdmin.CnS.Common;
using Quest.Toad.Plugin.Util;

namespace Quest.Compare.Server.MSSQL.Wrapper
{
	public class ServerCompareForm : DocumentForm, IItemPublisher, IActionItemPublisher
	{
		/// <summary>
		/// Runs once, before the first instance or static member is used, so the settings data root
		/// points under the plugin data directory before any comparison control is created.
		/// </summary>
		static ServerCompareForm()
		{
			MSSQL.Settings.ApplicationDataRoot = Plugin.ApplicationDataDirectory + @"\Plugins\SqlServer\Compare\Server";
		}
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The comparison control owned by this form. It is also registered in the shared Settings
		/// list and has to be removed from there when the form goes away.
		/// </summary>
		private ServersCompareControl m_cServerCompare;
		private void ServerCompareForm_Closed(object sender, EventArgs e)
		{
			// Drops this form's control from the shared list so that later option saves no longer
			// refresh it. Dispose removes it as well, and removing an absent item from an
			// ArrayList does nothing.
			Settings.Controls.Remove(m_cServerCompare);
		}

		#region Ctors
		public ServerCompareForm()
		{
			InitializeComponent();
			// InitializeComponent sets the help file and topic to empty strings, so the real
			// values are assigned after it.
			helpTopicProvider.SetHelpFile(this, "TS30.chm");
			helpTopicProvider.SetHelpTopic(this, "Server_Compare/Welcome_Server_Compare.htm");

			// Creates the control and adds it to the shared list in one call.
			m_cServerCompare=Settings.GetServerCompareControl();
			// WorkingArea Size added for "NOT Maximized starting" problem
			m_cServerCompare.Size = Screen.PrimaryScreen.WorkingArea.Size;
			this.Size = Screen.PrimaryScreen.WorkingArea.Size;
			// These handlers are attached before InitPlugin, so events raised while the plugin
			// initialises already reach the form.
			m_cServerCompare.ScriptGenerated +=new ScriptGeneratedEventHandler(m_cServerCompare_ScriptGenerated);
			m_cServerCompare.HelpActivated+=new HelpEventHandlerAdv(m_cServerCompare_HelpActivated);
			m_cServerCompare.InvalidateActions += new EventHandler(m_cServerCompare_InvalidateActions);
			m_cServerCompare.InitPlugin();
			// ProjectModified is attached only after InitPlugin, so a change raised during
			// initialisation does not reach the form's modified handler.
			m_cServerCompare.ProjectModified +=new EventHandler(m_cServerCompare_ProjectModified);


			FileName=string.Empty;
			m_cServerCompare.Dock = DockStyle.Fill;
			this.Controls.Add(m_cServerCompare);
			// With ConnectOnStartup set, the project editor opens at once, after the control has
			// been added to the form. A confirmed edit marks the document modified; otherwise the
			// form opens with no project loaded.
			if(MSSQL.Settings.ConnectOnStartup)
				NewProject();
			this.Closed += new EventHandler(ServerCompareForm_Closed);			
		}
		#endregion

		#region IItemPublisher Members

        public DevExpress.XtraBars.BarItem[] GetBarItems()
		{
			
			// Hands the control's own label items to the host to place on its bars.
			return new BarItem[]{m_cServerCompare.m_lblOperation, m_cServerCompare.m_lblServerSecond, m_cServerCompare.m_lblServerFirst};
		}

		public void RemovedItems(BarItem[] items)
		{
		}

		#endregion

		#region Props

		override public bool IsModified
		{
			get
			{
				// The getter reports the control's project flag, and false before the control
				// exists. The setter only writes the base value, so assigning true here does not
				// change what this getter returns.
				return m_cServerCompare!=null&&m_cServerCompare.IsProjectModified;
			}
			set
			{
				base.IsModified = value;
			}
		}

        public bool IsProjectLoaded
		{
			get
			{
				try
				{
					// A project counts as loaded only when its data and both servers are set. Any
					// exception while reading them also yields false, so the menu, print and save
					// checks that call this do not throw from here.
					return m_cServerCompare.Data!=null && m_cServerCompare.Data.FirstServer!=null && m_cServerCompare.Data.SecondServer!=null;
				}
				catch
				{
					return false;
				}
			}
		}
		#endregion Props

		#region Toolbar/Menu event handlers
        public void SincWizardEnabled(DevExpress.XtraBars.BarItem item)
		{
			// Enabled follows the control's own rule for opening the synchronize form. The item
			// must be a BarButtonItem, because the cast throws otherwise.
			item.Enabled = m_cServerCompare.GetActionEnabled(CnsControlAction.OpenSynchronizeForm);
            ((BarButtonItem)item).PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
		}
		public void ApplyEqualFilter()
		{
			// Toggles the Equals bit. If it is set, masking with the other three flags clears it,
			// so Equals|NotEquals becomes NotEquals; otherwise it is ORed in. The mask also clears
			// any bit outside those four, and the view is redrawn in both cases.
			if((m_cServerCompare.Filter&FilterOptions.Equals)>0)
				m_cServerCompare.Filter&=(FilterOptions.NotEquals|FilterOptions.MissedItems|FilterOptions.AddedItems);
			else
				m_cServerCompare.Filter|=FilterOptions.Equals;
			m_cServerCompare.RefreshView();
		}

		public void ApplyDiffFilter()
		{
			// Same toggle pattern as ApplyEqualFilter, applied to the NotEquals bit.
			if((m_cServerCompare.Filter&FilterOptions.NotEquals)>0)
				m_cServerCompare.Filter&=(FilterOptions.Equals|FilterOptions.MissedItems|FilterOptions.AddedItems);
			else
				m_cServerCompare.Filter|=FilterOptions.NotEquals;
			m_cServerCompare.RefreshView();
		}

		public void ApplyMissFilter()
		{
			// Same toggle pattern, applied to the MissedItems bit.
			if((m_cServerCompare.Filter&FilterOptions.MissedItems)>0)
				m_cServerCompare.Filter&=(FilterOptions.Equals|FilterOptions.NotEquals|FilterOptions.AddedItems);
			else
				m_cServerCompare.Filter|=FilterOptions.MissedItems;
			m_cServerCompare.RefreshView();
		}

		public void ApplyAddFilter()
		{
			// Same toggle pattern, applied to the AddedItems bit.
			if((m_cServerCompare.Filter&FilterOptions.AddedItems)>0)
				m_cServerCompare.Filter&=(FilterOptions.Equals|FilterOptions.NotEquals|FilterOptions.MissedItems);
			else
				m_cServerCompare.Filter|=FilterOptions.AddedItems;
			m_cServerCompare.RefreshView();
		}
		/// <summary>
		/// Turns the item into a check button and shows it pressed while the Equals filter is on.
		/// </summary>
		public void EqualMenuItem (DevExpress.XtraBars.BarItem item)
		{
			item.Enabled = IsProjectLoaded;
			if (item is BarButtonItem)
			{
				BarButtonItem btn = (BarButtonItem)item;
				if ( btn.ButtonStyle != BarButtonStyle.Check )
					btn.ButtonStyle = BarButtonStyle.Check;
				// The button shows pressed only when it is enabled and the bit is set. While no
				// project is loaded it therefore shows up, even if the Equals filter is still on.
				btn.Down = btn.Enabled && (m_cServerCompare.Filter&FilterOptions.Equals)>0;
			}
		}

		public void AddMenuItem (DevExpress.XtraBars.BarItem item)
		{
			item.Enabled = IsProjectLoaded;
			if (item is BarButtonItem)
			{
				BarButtonItem btn = (BarButtonItem)item;
				if ( btn.ButtonStyle != BarButtonStyle.Check )
					btn.ButtonStyle = BarButtonStyle.Check;
				// Same rule as EqualMenuItem, for the AddedItems bit.
				btn.Down = btn.Enabled && (m_cServerCompare.Filter&FilterOptions.AddedItems)>0;
			}
		}

		public void MissMenuItem (DevExpress.XtraBars.BarItem item)
		{
			item.Enabled = IsProjectLoaded;
			if (item is BarButtonItem)
			{
				BarButtonItem btn = (BarButtonItem)item;
				if ( btn.ButtonStyle != BarButtonStyle.Check )
					btn.ButtonStyle = BarButtonStyle.Check;
				// Same rule as EqualMenuItem, for the MissedItems bit.
				btn.Down = btn.Enabled && (m_cServerCompare.Filter&FilterOptions.MissedItems)>0;
			}
		}

		public void DiffMenuItem (DevExpress.XtraBars.BarItem item)
		{
			item.Enabled = IsProjectLoaded;
			if (item is BarButtonItem)
			{
				BarButtonItem btn = (BarButtonItem)item;
				if ( btn.ButtonStyle != BarButtonStyle.Check )
					btn.ButtonStyle = BarButtonStyle.Check;
				// Same rule as EqualMenuItem, for the NotEquals bit.
				btn.Down = btn.Enabled && (m_cServerCompare.Filter&FilterOptions.NotEquals)>0;
			}
		}

		public void MenuItemEnabled (DevExpress.XtraBars.BarItem item)
		{
			// Enabled whatever the project state.
			item.Enabled = true;
		}

		public void RefreshMenuItem (DevExpress.XtraBars.BarItem item)
		{
			item.Enabled = IsProjectLoaded;
		}
  
		public void NewProject ()
		{
			// NewProject and EditProject both open the same project editor, and only a confirmed
			// edit marks the document modified.
			if (m_cServerCompare.EditProject())
				IsModified=true;
		}
		
		public void EditProject ()
		{
			if (m_cServerCompare.EditProject())
				IsModified=true;
		}

		public void MakeSnapshot ()
		{
			m_cServerCompare.MakeSnapshot();
		}

		public void RefreshData ()
		{
			m_cServerCompare.RefreshData();
			// Refreshed data no longer matches the saved file, so the document is marked modified
			// whatever the refresh found.
			IsModified=true;
		}

		public void Synchronize ()
		{
			m_cServerCompare.Synchronize();
			// A synchronize run marks the document modified in the same way.
			IsModified=true;
		}
		
		public void ShowOptionsDialog ()
		{
			m_cServerCompare.ShowOptionsDialog();
		}
		
		public void ShowHistory ()
		{
			m_cServerCompare.ShowSynchronizeHistory();
		}

		public void ToggleStatusBar ()
		{
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Removes the control here as well, so a form that is disposed without raising
				// Closed does not stay in the list that RefreshControls walks.
				Settings.Controls.Remove(m_cServerCompare);
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// helpTopicProvider
			// 
			this.helpTopicProvider.SetHelpFile(this, "");
			this.helpTopicProvider.SetHelpTopic(this, "");
			// 
			// ServerCompareForm
			// 
			this.Name = "ServerCompareForm";
			this.Size = new System.Drawing.Size(472, 414);
			this.ResumeLayout(false);

		}
		#endregion

        private void m_cServerCompare_ScriptGenerated(object sender, ScriptGeneratedEventArgs e)
        {
            // The script is opened against the comparison target. A connection description is
            // built from the target's server, database and credentials, with login and password
            // only when Windows authentication is off.
            Quest.Toad.Db.IConnection cur = Plugin.CurrentConnection;
            IConnectMediator nconn = Plugin.CreateConnectionMediator("SqlServer");

            nconn.SavePassword = true;
            nconn.WindowsAuthentication = e.TargetConnection.NTAuth;
            nconn.HostName = e.TargetConnection.Server;
            nconn.Database = e.TargetConnection.Database;
            if (!e.TargetConnection.NTAuth)
            {
                nconn.UserName = e.TargetConnection.Login;
                nconn.Password = e.TargetConnection.Password;
            }

            // A new connection is opened only when there is no current connection or the current
            // one does not equal the built description.
            if (cur == null || !cur.Equals(nconn))
                cur = Plugin.OpenConnection(nconn);

            // If no connection is available, the script is not opened.
            if (cur != null)
                Plugin.OpenScriptInEditor(e.Script,null);
        }
        
        private void m_cServerCompare_HelpActivated(object sender, HelpEventArgsAdv e)
        {
            string topic = e.HelpPageID;
            // remove start '/' from the help page id if present
            while (topic.StartsWith("/")) topic = topic.Remove(0, 1);
            Plugin.ShowTopic(topic,"TS30.chm",true);
        }

        private void m_cServerCompare_InvalidateActions(object sender, EventArgs e)
        {
            // Re-reads server names and error state into the status items whenever the control
            // reports that its actions changed.
            prepareStatusItems();
        }

        void  m_cServerCompare_ProjectModified(object sender, EventArgs e)
		{
			// Copies the control's flag into the base value.
			IsModified=m_cServerCompare.IsProjectModified;
		}
		#region IDocument Members

		public override string ModuleCaption()
		{
			return MSSQL.Settings.AppName;
		}

		public override bool CanPrint
		{
			get
			{
				// Printing is offered only for a loaded project; assignments to CanPrint are
				// ignored.
				return IsProjectLoaded;
			}
			set{}
		}

		public override void DoPrint(bool prompt)
		{
			// Printing is left to the control and is skipped without notice when no project is
			// loaded.
			if (IsProjectLoaded)
				m_cServerCompare.Print(prompt);
		}

		public override void DoPrintPreview()
		{
			if (IsProjectLoaded)
				this.m_cServerCompare.PrintPreview();
		}

		public override PrintDocument GetPrintDocument()
		{
			//We don't have one PrintDocument in this implementation
			return null;
		}

		public override bool CanClose
		{
			get
			{
				return base.CanClose;
			}
		}

		public override bool CanSaveFileAs
		{
			get
			{
				// Save As is offered only for a loaded project, as IsProjectLoaded decides.
				return IsProjectLoaded;
			}
			set
			{
				base.CanSaveFileAs = value;
			}
		}

		public override void DoFileSaveAs(string file)
		{
			// The file name and modified flag change only after SaveProject returns, so a save
			// that throws leaves both as they were.
			m_cServerCompare.SaveProject(file);
			FileName = file;
			IsModified=false;
		}

		public override void DoFileOpen(string file)
		{
			// FileName is set before the project loads, so it stays set even if OpenProject
			// throws.
			FileName = file;
			m_cServerCompare.OpenProject(file);
		}

		public override bool CanRefresh
		{
			get
			{
				// Refresh availability comes from the control's own action rules, and so does Save
				// below.
				return m_cServerCompare.GetActionEnabled(CnsControlAction.Refresh);
			}
		}

		public override void DoRefresh()
		{
			m_cServerCompare.RefreshData();
			// Same as RefreshData: a refresh always marks the document modified.
			IsModified=true;
		}

		public override bool Passthrough
		{
			get
			{
				return false;
			}
		}

		public override string FilterForSave
		{
			get
			{
				// Uses the file dialog filter format, display text first and pattern second, and
				// limits saving to .SSprj files.
				return MSSQL.Settings.AppName + " Project Files (*.SSprj)|*.SSprj";
			}
		}

		public override bool CanSaveFile
		{
			get
			{
				return m_cServerCompare.GetActionEnabled(CnsControlAction.Save);
			}
		}

		public override void DoFileSave(string file)
		{
			m_cServerCompare.SaveProject(file);
			// A save that returns clears the modified flag; FileName is not changed here.
			IsModified=false;
		}

		#endregion

		#region IActionItemPublisher Members
		Quest.Toad.Plugin.ActionItem m_statusSourceItem;
		ActionItem m_statusTargetItem;
		/// <summary>
		/// Built lazily by prepareStatusItems. The array holds the target item first and the source
		/// item second.
		/// </summary>
		ActionItem [] m_statusItems;
		public ActionItem [] GetActionItems()
		{
			// Captions and icons are brought up to date before the items are handed out, so the
			// host sees the current server state.
			prepareStatusItems();
            return m_statusItems;
		}

		private void prepareStatusItems()
		{
			// The items are created only once, and later calls only update them, so the host keeps
			// the same objects.
			if(m_statusItems==null)
			{
				m_statusSourceItem=new ActionItem(ActionItemTypeEnum.StatusText,
					PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerFirst),Resources.Text_NotConnected);
				m_statusSourceItem.Width=150;
				m_statusSourceItem.Display=ActionItemDisplayEnum.ImageAndText;

				m_statusTargetItem=new ActionItem(ActionItemTypeEnum.StatusText,
					PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerSecond),Resources.Text_NotConnected);
				m_statusTargetItem.Width=150;
				m_statusTargetItem.Display=ActionItemDisplayEnum.ImageAndText;  
				m_statusItems=new ActionItem []{m_statusTargetItem, m_statusSourceItem};
			}
			// The first server takes one of three states: null shows the not-connected text with
			// the normal icon, HasError shows its name with the error icon, and any other case
			// shows its name with the normal icon.
			if(m_cServerCompare.FirstServer==null)
			{
				m_statusSourceItem.Caption=Resources.Text_NotConnected;
				m_statusSourceItem.ImageIndex = PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerFirst);
			}
            else if (m_cServerCompare.FirstServer.HasError)
            {
                m_statusSourceItem.ImageIndex = PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerFirstError);
                m_statusSourceItem.Caption = m_cServerCompare.FirstServerName;

            }
            else
			{
				m_statusSourceItem.ImageIndex = PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerFirst);
				m_statusSourceItem.Caption=m_cServerCompare.FirstServerName;
			}
			// The second server, which feeds the target item, goes through the same three cases.
			if(m_cServerCompare.SecondServer==null)
			{
				m_statusTargetItem.Caption = Resources.Text_NotConnected;
				m_statusTargetItem.ImageIndex = PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerSecond);
			}
            else if (m_cServerCompare.SecondServer.HasError)
            {
                m_statusTargetItem.ImageIndex = PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerSecondError);
                m_statusTargetItem.Caption = m_cServerCompare.SecondServerName;
            }
            else
			{
				m_statusTargetItem.ImageIndex = PluginAssembly.GetPlugin(typeof(ServerImages)).GetImageIndex((int)ServerImages.Icons.ServerSecond);
				m_statusTargetItem.Caption = m_cServerCompare.SecondServerName;
			}
		}
	
		public void RemovedActionItems (ActionItem[] items)
		{
		}
		#endregion
    }
}
