using System;
using System.Collections.Generic;
using System.IO;
using moviecreatormodel;

/// <summary>
/// A folder of test media and a config naming them, for a CQuaroNex as the program starts it.
/// </summary>
public sealed class ModelFolder : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "movieeditor_test_" + Guid.NewGuid().ToString("N"));

    public ModelFolder()
    {
        Directory.CreateDirectory(Folder);
    }

    public string File(string name)
    {
        string path = Path.Combine(Folder, name);
        System.IO.File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        return path;
    }

    public string Config(params string[] lines)
    {
        string path = Path.Combine(Folder, "config.txt");
        System.IO.File.WriteAllLines(path, lines);
        return path;
    }

    public unsafe CQuaroNex SetupModel(params string[] lines)
    {
        CQuaroNex model = new CQuaroNex(Config(lines));
        bool over = false;
        model.SetupTimelineFromConfigForPreview(false, &over, new List<string>());
        return model;
    }

    public void Dispose()
    {
        Directory.Delete(Folder, true);
    }
}
