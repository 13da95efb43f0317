/*
 * Registers the minimap control with the host program as a tabbed plugin. The host asks for its
 * name and type, then calls GetTab, which wraps a new MinimapMakerControl in a tab page.
 */
using System;
using plugin;
using System.Windows.Forms;

namespace MinimapMakerPlugin
{
  using PluginType = pluginType.PluginTypes;

	/// <summary>
	/// Summary description for MinimapMakerPlugin.
	/// </summary>
	public class MinimapMakerPlugin : pluginType
	{
    private const string sPluginName = "Minimap Maker";    
           
		/// <summary>
		/// Stores the constructor of MinimapMakerPlugin
		/// </summary>
		public MinimapMakerPlugin() 
		{
		}

		public override string GetName()
		{
			return MinimapMakerPlugin.sPluginName;
		}

		public override PluginType GetPluginType()
		{
			return PluginType.Tabbed;
		}

		public override TabPage GetTab(MainProgramInfoType MainProgramInfo)
		{
			TabPage tab = new TabPage();
			// Each call builds a fresh control and tab from the host's info.
			MinimapMakerControl mmControl = new MinimapMakerControl(MainProgramInfo);
			tab.Controls.Add(mmControl);

			return tab;
		}

		/// <summary>
		/// Does nothing; the tab returned by GetTab holds all the behaviour.
		/// </summary>
		public override void Show(object sender, EventArgs e)
		{
		}
	}
}
