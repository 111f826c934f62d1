/*
 * Provides the general-options page in the host's options dialog by wrapping one option control
 * with its title hidden. SaveConfig writes the control's values, stores the project settings as
 * the default and refreshes every registered comparison control, in that order. Help points to the
 * general options topic.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quest.Toad.Settings;
using Quest.Toad.Util;
using Quest.Toad.Plugin;
using Quest.Compare.Server.MSSQL.UI.Dialogs;
using Quest.Toad.Help;

namespace Quest.Compare.Server.MSSQL.Wrapper
{
	public class ServerCompareSettingsGeneral : UserControl, IConfigControl, IHelpContext
	{
		private OptionsGeneral m_optionControl;

		#region Ctors
		public ServerCompareSettingsGeneral()
		{
			InitializeComponent();
			// Must come after InitializeComponent, because the option control field is null until
			// the designer code creates it.
			m_optionControl.HideTitle();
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
				throw new Exception("ServerCompareSettingsGeneral:Caption");
			}
		}

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_optionControl = new OptionsGeneral();
            this.SuspendLayout();
			// 
			// m_optionControl
			// 
            this.m_optionControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_optionControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.m_optionControl.InToad = true;
            this.m_optionControl.Location = new System.Drawing.Point(0, 0);
            this.m_optionControl.Name = "m_optionControl";
            this.m_optionControl.Size = new System.Drawing.Size(523, 294);
            this.m_optionControl.TabIndex = 0;
			// 
			// ServerCompareSettingsGeneral
			// 
			this.Controls.Add(this.m_optionControl);
            this.Name = "ServerCompareSettingsGeneral";
            this.Size = new System.Drawing.Size(523, 294);
            this.ResumeLayout(false);
		}
		#endregion

		public string GetToolTip(Control control)
		{
			return string.Empty;
		}

		#region IHelpContext Members

		public string HelpContext()
		{
            return "Server_Compare/Options/server_compare_general_options.htm";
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
