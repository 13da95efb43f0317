using System;
using System.Windows.Forms;
namespace plugin
{
	
	public abstract class pluginType
	{
		/// <summary>
		/// Matches the EventHandler signature, so it can subscribe to events directly.
		/// </summary>
		abstract public void Show(object sender, System.EventArgs e);
		abstract public string GetName();
		abstract public PluginTypes GetPluginType();
		/// <summary>
		/// The host hands in its StatusBar and the game folder.
		/// </summary>
		abstract public TabPage GetTab(MainProgramInfoType MainProgramInfo);
		
		public enum PluginTypes
		{
			Windowed,
			Tabbed
		}

		public struct MainProgramInfoType
		{
			public StatusBar statusBar;
			public string sLanvaviaFolder;
		}
	}
}
