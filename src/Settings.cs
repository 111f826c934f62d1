/*
 * Keeps a process-wide list of every comparison control created through GetServerCompareControl,
 * so that an options page can refresh all open views after a save. Forms remove their own control
 * on close and on dispose.
 */
using System.Collections;
using Quest.Compare.Server.MSSQL.UI;


namespace Quest.Compare.Server.MSSQL.Wrapper
{
	internal class Settings
	{
		#region Ctors
		internal Settings()
		{
		}
		#endregion 
		
		#region Props
		static ArrayList s_controls = new ArrayList();
		#endregion Props

		#region Misc
		internal static ServersCompareControl GetServerCompareControl()
		{
			ServersCompareControl sc = new ServersCompareControl();
			s_controls.Add(sc);
			return sc;
		}

		internal static ArrayList Controls
		{
			get
			{
				return s_controls;
			}
		}

		internal static void RefreshControls()
		{
			foreach (ServersCompareControl cnsControl in Controls)
			{
				// Each entry is cast to ServersCompareControl, so anything else placed in the list
				// would throw here.
				cnsControl.RefreshView();
			}
		}
		#endregion
	}
}
