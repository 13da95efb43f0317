using System.IO;
using System.Linq;
using System.Windows.Forms;
using plugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class MinimapMakerPluginTests
{
    [Fact]
    public void TabListsTheMapsOfTheFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(folder + "nm1.map", new byte[0]);
        File.WriteAllBytes(folder + "nm5.map", new byte[0]);

        pluginType.MainProgramInfoType info;
        info.statusBar = new StatusBar();
        info.sLanvaviaFolder = folder;

        using (Form form = new Form())
        {
            TabControl tabs = new TabControl();
            tabs.TabPages.Add(new MinimapMakerPlugin.MinimapMakerPlugin().GetTab(info));
            form.Controls.Add(tabs);
            form.Show();
            ListBox maps = (ListBox)form.Controls.Find("listBoxMaps", true)[0];

            Assert.Equal(new[] { "Map 1", "Map 5 - Midgard Map" }, maps.Items.Cast<string>().OrderBy(s => s));
        }
        Directory.Delete(folder, true);
    }
}
