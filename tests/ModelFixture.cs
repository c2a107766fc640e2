/*
 * Builds throwaway test media inside a per-instance temporary folder: placeholder files, real PNG
 * pictures, minimal MP4 files and a config file. SetupModel turns a config into a CQuaroNex with
 * its timeline built, the way the tests expect the program to start one. Dispose deletes the
 * folder and everything the tests wrote there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using moviecreatormodel;

/// <summary>
/// A folder of test media and a config naming them, for a CQuaroNex as the program starts it.
/// </summary>
public sealed class ModelFolder : IDisposable
{
    /// <summary>
    /// A fresh guid per instance keeps parallel test classes out of each other's folders.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "movieeditor_test_" + Guid.NewGuid().ToString("N"));

    public ModelFolder()
    {
        Directory.CreateDirectory(Folder);
    }

    /// <summary>
    /// Writes the same four bytes whatever the name, so only the extension tells the files apart.
    /// </summary>
    public string File(string name)
    {
        string path = Path.Combine(Folder, name);
        System.IO.File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
        return path;
    }

    /// <summary>A PNG picture of the given size.</summary>
    public string Picture(string name, int width, int height)
    {
        string path = Path.Combine(Folder, name);
        using (var bitmap = new System.Drawing.Bitmap(width, height))
            bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
        return path;
    }

    /// <summary>An MP4 holding only the boxes that give its length, frame size, frame rate and video codec.</summary>
    public string Movie(string name, int seconds, int width, int height, int fps, string codec = "avc1")
    {
        // Builds one MP4 box: a big-endian size that counts the 8-byte header, the four-character
        // type, then the body.
        Func<string, byte[][], byte[]> box = (type, parts) =>
        {
            var body = parts.SelectMany(p => p).ToArray();
            return BigEndian(8 + body.Length).Concat(System.Text.Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        };
        // Timescale 1000 with duration seconds*1000; for example, 20 s gives 20000/1000.
        byte[] mvhd = box("mvhd", new[] { new byte[12], BigEndian(1000), BigEndian(seconds * 1000), new byte[80] });
        // Width and height are stored as 16.16 fixed point, hence the shift by 16.
        byte[] tkhd = box("tkhd", new[] { new byte[76], BigEndian(width << 16), BigEndian(height << 16) });
        // Media timescale is fps*100 units per second. For 25 fps and 1 s that is 2500, and the
        // duration is also 2500.
        byte[] mdhd = box("mdhd", new[] { new byte[12], BigEndian(fps * 100), BigEndian(seconds * fps * 100), new byte[4] });
        byte[] hdlr = box("hdlr", new[] { new byte[8], System.Text.Encoding.ASCII.GetBytes("vide"), new byte[13] });
        // One table entry: seconds*fps frames, each lasting 100 units, which makes each frame
        // 1/fps s long.
        byte[] stts = box("stts", new[] { new byte[4], BigEndian(1), BigEndian(seconds * fps), BigEndian(100) });
        // A single sample entry whose type is the codec name, so passing hvc1 yields a movie the
        // engine reports it cannot decode.
        byte[] stsd = box("stsd", new[] { new byte[4], BigEndian(1), box(codec, new[] { new byte[8] }) });
        byte[] trak = box("trak", new[] { tkhd, box("mdia", new[] { mdhd, hdlr, box("minf", new[] { box("stbl", new[] { stsd, stts }) }) }) });
        string path = Path.Combine(Folder, name);
        System.IO.File.WriteAllBytes(path, box("ftyp", new[] { System.Text.Encoding.ASCII.GetBytes("isom") }).Concat(box("moov", new[] { mvhd, trak })).ToArray());
        return path;
    }

    /// <summary>
    /// Most significant byte first; 1000 becomes 00 00 03 E8.
    /// </summary>
    private static byte[] BigEndian(int value)
    {
        return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    /// <summary>
    /// Every call overwrites the same config.txt.
    /// </summary>
    public string Config(params string[] lines)
    {
        string path = Path.Combine(Folder, "config.txt");
        System.IO.File.WriteAllLines(path, lines);
        return path;
    }

    public unsafe CQuaroNex SetupModel(params string[] lines)
    {
        // The over flag and the empty list are passed in, but their results are not checked.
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
