/*
 * Declares byte-packed layouts of the Windows bitmap file header and bitmap info header, so each
 * can be marshalled to or from raw bytes. Pack = 1 removes padding: the file header is exactly 14
 * bytes. BI_RGB marks uncompressed pixels.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoLor.MiscUtility
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct BITMAPFILEHEADER
    {
        public UInt16 bfType;
        public UInt32 bfSize;
        public UInt16 bfReserved1;
        public UInt16 bfReserved2;
        public UInt32 bfOffBits;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct BITMAPINFOHEADER
    {
        public UInt32 biSize;
        public Int32 biWidth;
        public Int32 biHeight;
        public UInt16 biPlanes;
        public UInt16 biBitCount;
        public UInt32 biCompression;
        public UInt32 biSizeImage;
        public Int32 biXPelsPerMeter;
        public Int32 biYPelsPerMeter;
        public UInt32 biClrUsed;
        public UInt32 biClrImportant;

        public const int BI_RGB = 0;
    }
}
