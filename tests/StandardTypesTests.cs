using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using standardTypes;
using Xunit;

public class StandardTypesTests
{
    static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void IniSettingsAreWrittenAndReadBack()
    {
        string folder = NewFolder();
        // Windows callers name the file with backslashes.
        string file = folder + "\\settings.ini";

        IntINI width = new IntINI(file, "Window", "Width");
        Assert.Equal(0u, width.Read());
        width.Write(640);
        width.Write(800);
        Assert.Equal(800u, width.Read());

        BoolINI sound = new BoolINI(file, "Options", "Sound");
        Assert.False(sound.Read());
        sound.Write(true);
        Assert.True(sound.Read());
        sound.Write(false);
        Assert.False(sound.Read());

        StringINI title = new StringINI(file, "Window", "Title");
        Assert.Equal("", title.Read());
        title.Write("Lanvavia");
        title.Write("Lanvavia Utilities");
        Assert.Equal("Lanvavia Utilities", new StringINI(file, "WINDOW", "title").Read());
        Assert.Equal(800u, width.Read());

        Directory.Delete(folder, true);
    }

    static byte[] Records(params int[][] fields)
    {
        // Each record is its fields' lengths in bytes, filled with the record's number plus 200.
        byte[] data = new byte[300];
        for (int record = 0; record < 2; ++record)
        {
            int offset = record * 128;
            foreach (int[] field in fields)
            {
                for (int i = 0; i < field[1]; ++i)
                {
                    data[offset + field[0] + i] = (byte)(200 + record + i);
                }
            }
        }
        return data;
    }

    static string Expected(int record, int length)
    {
        return new string(Enumerable.Range(0, length).Select(i => (char)(byte)(200 + record + i)).ToArray());
    }

    [Fact]
    public void SpellFileLoadsWholeRecords()
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, Records(new[] { 4, 50 }, new[] { 54, 50 }));

        Spells spells = new Spells(file);

        Assert.Equal(2, spells.SpellList.Count);
        for (int i = 0; i < 2; ++i)
        {
            Assert.Equal(Expected(i, 50), new string(spells.SpellList[i].Name));
            Assert.Equal(Expected(i, 50), new string(spells.SpellList[i].castWord));
        }
        File.Delete(file);
    }

    [Fact]
    public void SkillFileLoadsWholeRecords()
    {
        string file = Path.GetTempFileName();
        File.WriteAllBytes(file, Records(new[] { 0, 20 }, new[] { 35, 25 }));

        Skills skills = new Skills(file);

        Assert.Equal(2, skills.SkillList.Count);
        for (int i = 0; i < 2; ++i)
        {
            Assert.Equal(Expected(i, 20), new string(skills.SkillList[i].name));
            Assert.Equal(Expected(i, 25), new string(skills.SkillList[i].title));
        }
        File.Delete(file);
    }

    [Fact]
    public void GameFolderIsFoundInTheWorkingFolderThenTheToolsKey()
    {
        string game = NewFolder();
        File.WriteAllText(Path.Combine(game, "lanvavia.ini"), "");
        string elsewhere = NewFolder();
        string before = Environment.CurrentDirectory;
        string key = new helpers().LanvaviaUtilitiesRegistryKey;
        try
        {
            Environment.CurrentDirectory = game;
            Assert.Equal(".\\", new helpers().GetLanvaviaDirectory());

            Registry.CurrentUser.CreateSubKey(key).SetValue("LanvaviaDirectory", game + "\\");
            Environment.CurrentDirectory = elsewhere;
            Assert.Equal(game + "\\", new helpers().GetLanvaviaDirectory());
        }
        finally
        {
            Environment.CurrentDirectory = before;
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            Directory.Delete(game, true);
            Directory.Delete(elsewhere, true);
        }
    }
}
