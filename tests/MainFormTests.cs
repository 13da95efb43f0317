using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanvaviaUtilities;
using standardTypes;
using Xunit;

public class MainFormTests
{
    [Fact]
    public void GoWritesTheMinimapOfTheSelectedMap()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        foreach (string file in Directory.GetFiles(PreviewToolTests.StandIn, "*", SearchOption.AllDirectories))
        {
            string copy = folder + file.Substring(PreviewToolTests.StandIn.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        string thumb = Path.Combine(folder, "artdir", "0", "45.pc1");
        File.WriteAllText(thumb, "old");
        string before = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            using (MainForm form = new MainForm(new helpers().GetLanvaviaDirectory()))
            {
                form.Show();
                StatusBar status = form.Controls.OfType<StatusBar>().Single();
                ListBox maps = (ListBox)form.Controls.Find("listBoxMaps", true)[0];
                Button go = (Button)form.Controls.Find("buttonGo", true)[0];

                go.PerformClick();
                Assert.Equal("", status.Text);

                maps.SelectedItem = "Map 5 - Midgard Map";
                ((RadioButton)form.Controls.Find("radioButtonLowQuality", true)[0]).Checked = true;
                go.PerformClick();

                Assert.Equal("Done", status.Text);
                using (Bitmap minimap = new Bitmap(Path.Combine(folder, "artdir", "0", "45.bmp")))
                {
                    Assert.Equal(new Size(1024, 512), minimap.Size);
                    Assert.Equal(PixelFormat.Format24bppRgb, minimap.PixelFormat);
                }
                Assert.False(File.Exists(thumb));
            }
        }
        finally
        {
            Environment.CurrentDirectory = before;
            Directory.Delete(folder, true);
        }
    }
}
