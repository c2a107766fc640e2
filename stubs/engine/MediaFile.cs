// Stand-in for the native engine's media reader. Frames are not decoded: a movie's length,
// frame size, frame rate and whether its video is HEVC are read from its MP4/MOV boxes (mvhd,
// tkhd, mdhd, hdlr, stts, stsd); a file without them is not a supported movie. There is no HEVC
// decoder: an HEVC movie and a .hif picture can't be decoded. Image thumbnails are scaled with
// System.Drawing; a movie's thumbnail frames are blank. Thumbnail buffers are 32-bit BGRA and live
// until FreeThumbnailBuffers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

internal sealed class MovieInfo
{
    public long Duration;
    public double FrameRate;
    public int Width;
    public int Height;
    public bool Hevc;
}

internal unsafe partial class Module1
{
    internal static MovieInfo ReadMovieInfo(string strPath)
    {
        try
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(strPath)))
            {
                MovieInfo info = new MovieInfo();
                bool found = ReadBoxes(reader, reader.BaseStream.Length, info, false);
                return found && info.Duration > 0 ? info : null;
            }
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            return null;
        }
    }

    private static uint ReadUInt32BE(BinaryReader reader)
    {
        byte[] b = reader.ReadBytes(4);
        if (b.Length < 4)
            throw new EndOfStreamException();
        return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
    }

    private static ulong ReadUInt64BE(BinaryReader reader)
    {
        return ((ulong)ReadUInt32BE(reader) << 32) | ReadUInt32BE(reader);
    }

    /// <summary>Walks the boxes up to end; returns whether mvhd was found.</summary>
    private static bool ReadBoxes(BinaryReader reader, long end, MovieInfo info, bool bVideoTrack)
    {
        bool found = false;
        while (reader.BaseStream.Position + 8 <= end)
        {
            long start = reader.BaseStream.Position;
            long size = ReadUInt32BE(reader);
            string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
            if (size == 1)
                size = (long)ReadUInt64BE(reader);
            else if (size == 0)
                size = end - start;
            if (size < 8 || start + size > end)
                break;
            long boxEnd = start + size;
            switch (type)
            {
            case "moov":
            case "trak":
            case "mdia":
            case "minf":
            case "stbl":
                if (type == "trak")
                    bVideoTrack = IsVideoTrack(reader, boxEnd);
                found |= ReadBoxes(reader, boxEnd, info, bVideoTrack);
                break;
            case "mvhd":
            {
                int version = reader.ReadByte();
                reader.ReadBytes(3 + (version == 1 ? 16 : 8));
                uint timescale = ReadUInt32BE(reader);
                ulong duration = version == 1 ? ReadUInt64BE(reader) : ReadUInt32BE(reader);
                if (timescale != 0)
                    info.Duration = (long)(duration * 10000000.0 / timescale);
                found = true;
                break;
            }
            case "tkhd":
                if (bVideoTrack)
                {
                    reader.BaseStream.Position = boxEnd - 8;
                    info.Width = (int)(ReadUInt32BE(reader) >> 16);
                    info.Height = (int)(ReadUInt32BE(reader) >> 16);
                }
                break;
            case "mdhd":
            {
                int version = reader.ReadByte();
                reader.ReadBytes(3 + (version == 1 ? 16 : 8));
                s_lastMediaTimescale = ReadUInt32BE(reader);
                break;
            }
            case "stsd":
                if (bVideoTrack)
                {
                    reader.ReadBytes(12);
                    string format = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    info.Hevc = (format == "hvc1") || (format == "hev1");
                }
                break;
            case "stts":
                if (bVideoTrack)
                {
                    reader.ReadBytes(4);
                    if (ReadUInt32BE(reader) > 0)
                    {
                        ReadUInt32BE(reader);
                        uint delta = ReadUInt32BE(reader);
                        if (delta != 0 && s_lastMediaTimescale != 0)
                            info.FrameRate = (double)s_lastMediaTimescale / delta;
                    }
                }
                break;
            }
            reader.BaseStream.Position = boxEnd;
        }
        return found;
    }

    [ThreadStatic]
    private static uint s_lastMediaTimescale;

    /// <summary>Looks ahead in a trak for an hdlr box of handler type "vide".</summary>
    private static bool IsVideoTrack(BinaryReader reader, long end)
    {
        long position = reader.BaseStream.Position;
        byte[] body = reader.ReadBytes((int)Math.Min(end - position, 1 << 20));
        reader.BaseStream.Position = position;
        string text = Encoding.ASCII.GetString(body);
        int hdlr = text.IndexOf("hdlr", StringComparison.Ordinal);
        return hdlr >= 0 && hdlr + 16 <= text.Length && text.Substring(hdlr + 12, 4) == "vide";
    }

    /// <summary>Whether the file is HEVC-coded: a .hif picture, or a movie whose video sample entry is hvc1 or hev1.</summary>
    internal static bool IsHevcCoded(string strPath)
    {
        if (string.Equals(Path.GetExtension(strPath), ".hif", StringComparison.OrdinalIgnoreCase))
            return true;
        MovieInfo info = ReadMovieInfo(strPath);
        return info != null && info.Hevc;
    }

    /// <summary>The engine stand-in has no HEVC decoder.</summary>
    internal static bool HasHevcDecoder()
    {
        return false;
    }

    /// <summary>A picture's width and height from its header; empty when it can't be read.</summary>
    internal static Size ReadImageSize(string strPath)
    {
        try
        {
            using (FileStream stream = File.OpenRead(strPath))
            using (Image image = Image.FromStream(stream, false, false))
                return image.Size;
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is ExternalException)
        {
            return Size.Empty;
        }
    }

    internal const int ThumbnailWidth = 160;
    internal const int ThumbnailHeight = 90;
    private static readonly List<IntPtr> s_thumbnailBuffers = new List<IntPtr>();

    private static byte* AllocThumbnailBuffer(int size)
    {
        IntPtr buffer = Marshal.AllocHGlobal(size);
        lock (s_thumbnailBuffers)
            s_thumbnailBuffers.Add(buffer);
        return (byte*)buffer;
    }

    /// <summary>A blank (black) frame of the given size.</summary>
    internal static byte* MakeBlankFrame(int width, int height)
    {
        byte* buffer = AllocThumbnailBuffer(width * height * 4);
        for (int i = 0; i < width * height * 4; i++)
            buffer[i] = (byte)((i % 4 == 3) ? 0xFF : 0);
        return buffer;
    }

    /// <summary>The image scaled to fit the thumbnail size; null when it can't be read.</summary>
    internal static byte* MakeImageThumbnail(string strPath, int* width, int* height, int* stride)
    {
        try
        {
            using (Image image = Image.FromFile(strPath))
            {
                double scale = Math.Min((double)ThumbnailWidth / image.Width, (double)ThumbnailHeight / image.Height);
                int w = Math.Max(1, (int)(image.Width * scale));
                int h = Math.Max(1, (int)(image.Height * scale));
                using (Bitmap bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                        g.DrawImage(image, 0, 0, w, h);
                    BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    byte* buffer = AllocThumbnailBuffer(data.Stride * h);
                    Buffer.MemoryCopy((void*)data.Scan0, buffer, data.Stride * h, data.Stride * h);
                    *width = w;
                    *height = h;
                    *stride = data.Stride;
                    bitmap.UnlockBits(data);
                    return buffer;
                }
            }
        }
        catch (Exception e) when (e is OutOfMemoryException || e is IOException || e is ArgumentException || e is ExternalException)
        {
            return null;
        }
    }

    internal static void FreeThumbnailBuffers()
    {
        lock (s_thumbnailBuffers)
        {
            foreach (IntPtr buffer in s_thumbnailBuffers)
                Marshal.FreeHGlobal(buffer);
            s_thumbnailBuffers.Clear();
        }
    }

    /// <summary>Develops a RAW image into a JPEG file: the stand-in writes a blank picture of the thumbnail size.</summary>
    internal static bool DevelopRawImage(string strRawPath, string strJpegPath)
    {
        if (!File.Exists(strRawPath))
            return false;
        using (Bitmap bitmap = new Bitmap(ThumbnailWidth, ThumbnailHeight))
            bitmap.Save(strJpegPath, ImageFormat.Jpeg);
        return true;
    }
}
