/*
 * Provides the comparison-options page in the host's options dialog by wrapping one option
 * control. SaveConfig writes the control's values, stores the project settings as the default and
 * then refreshes every registered comparison control so open views show the new options. Help
 * points to the comparison options topic.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quest.Toad.Settings;
using Quest.Toad.Util;
using Quest.Toad.Plugin;
using Quest.Compare.Server.MSSQL.UI.Dialogs;
using Quest.Toad.Help;

namespace Quest.Compare.Server.MSSQL.Wrapper
{
	public class ServerCompareSettingsCompare : UserControl, IConfigControl, IHelpContext
	{
		private OptionCompare m_optionControl;

		private void InitializeComponent()
		{
            this.m_optionControl = new OptionCompare();
            this.SuspendLayout();
			// 
			// m_optionControl
			// 
            this.m_optionControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_optionControl.InToad = true;
            this.m_optionControl.Location = new System.Drawing.Point(0, 0);
            this.m_optionControl.Name = "m_optionControl";
            this.m_optionControl.Size = new System.Drawing.Size(479, 293);
            this.m_optionControl.TabIndex = 0;
			// 
			// ServerCompareSettingsCompare
			// 
            this.Controls.Add(this.m_optionControl);
            this.Name = "ServerCompareSettingsCompare";
            this.Size = new System.Drawing.Size(479, 293);
            this.ResumeLayout(false);
		}
		#region Ctors
		public ServerCompareSettingsCompare()
		{
			InitializeComponent();
		}
		#endregion

		#region Misc
		public void SaveConfig()
		{
			m_optionControl.Save();
			MSSQL.Settings.Project.SaveAsDefault();
			// Refreshing comes last, so the views redraw with the values that were just saved.
			Settings.RefreshControls();
		}
		#endregion
		#region IConfigControl Members

		public string Caption
		{
			get
			{
				return "Server Compare for SQL Server";
			}
			set
			{
				// The caption is fixed, and any attempt to set it throws.
				throw new Exception("ServerCompareSettingsCompare:Caption");
			}
		}

		#endregion

		public string GetToolTip(Control control)
		{
			return string.Empty;
		}

		#region IHelpContext Members

		public string HelpContext()
		{
			return "Server_Compare/Options/compare_options.htm";
		}

		public string HelpFile()
		{
 			return "TS30.chm";
		}

		public bool InvokeContextHelp()
		{
			return false;
		}
		#endregion
	}
}
