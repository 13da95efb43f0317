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
		abstract public int GetPluginType();
		/// <summary>
		/// With ref, an implementation may replace the caller's StatusBar reference.
		/// </summary>
		abstract public TabPage GetTab(ref StatusBar statusBar);
		
		public enum PluginTypes
		{
			Windowed,
			Tabbed
		}
	}
}
