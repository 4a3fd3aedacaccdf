using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using Avalonia;
using Avalonia.Media.Imaging;

namespace AtlasGenerator.ViewModels;

/// <summary>
/// One PNG in the sprite list, with its place in the last generated atlas.
/// </summary>
public class SpriteItem
{
    public SpriteItem(string path)
    {
        var bytes = File.ReadAllBytes(path);
        using (var stream = new MemoryStream(bytes))
            Thumbnail = new Bitmap(stream);
        FileName = Path.GetFileName(path);
        FrameCount = ReadFrameCount(bytes);
    }

    /// <summary>
    /// The whole image: the list shows it small, and the atlas is drawn from it.
    /// </summary>
    public Bitmap Thumbnail { get; }
    public string FileName { get; }
    public PixelSize Size => Thumbnail.PixelSize;
    public string Dimensions => $"{Size.Width} × {Size.Height}";
    public int FrameCount { get; }

    /// <summary>
    /// Where the last Generate put this sprite; null until a Generate has placed it.
    /// </summary>
    public PixelRect? Place { get; set; }

    /// <summary>
    /// The frame count of an animated PNG's acTL chunk, which comes before the image data;
    /// any other PNG holds one frame.
    /// </summary>
    private static int ReadFrameCount(byte[] png)
    {
        // Each chunk: a 4-byte big-endian data length, a 4-byte type, the data and a 4-byte CRC.
        for (long at = 8; at + 12 <= png.Length; at += 12 + BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan((int)at)))
        {
            var type = Encoding.ASCII.GetString(png, (int)at + 4, 4);
            if (type == "acTL" && at + 16 <= png.Length)
                return (int)BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan((int)at + 8));
            if (type == "IDAT")
                break;
        }
        return 1;
    }
}
