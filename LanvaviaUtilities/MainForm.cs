using System;
using System.Windows.Forms;
using plugin;
using standardTypes;

namespace LanvaviaUtilities
{
	/// <summary>
	/// The main window: the Minimap Maker tab above the status bar it writes to.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControlPlugins;
		private System.Windows.Forms.StatusBar statusBar;

		public MainForm(string sLanvaviaFolder)
		{
			this.tabControlPlugins = new System.Windows.Forms.TabControl();
			this.tabControlPlugins.Dock = System.Windows.Forms.DockStyle.Fill;
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.Controls.Add(this.tabControlPlugins);
			this.Controls.Add(this.statusBar);
			this.ClientSize = new System.Drawing.Size(240, 340);
			this.Text = "Lanvavia Utilities";

			pluginType plugin = new MinimapMakerPlugin.MinimapMakerPlugin();
			pluginType.MainProgramInfoType MainProgramInfo;
			MainProgramInfo.statusBar = this.statusBar;
			MainProgramInfo.sLanvaviaFolder = sLanvaviaFolder;
			TabPage tab = plugin.GetTab(MainProgramInfo);
			tab.Text = plugin.GetName();
			this.tabControlPlugins.TabPages.Add(tab);
		}

		[STAThread]
		static void Main()
		{
			string sLanvaviaFolder = new helpers().GetLanvaviaDirectory();
			// An empty folder means the user declined to pick one, and the program cannot run without it.
			if (sLanvaviaFolder == "")
				return;
			Application.Run(new MainForm(sLanvaviaFolder));
		}
	}
}
