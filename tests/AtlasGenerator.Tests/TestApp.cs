using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Headless;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using AtlasGenerator;
using AtlasGenerator.Tests;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
// Lang is one shared instance, so tests that switch the language must not overlap the others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AtlasGenerator.Tests;

/// <summary>
/// The program's App on Avalonia's headless platform, drawing with Skia so that bitmaps hold real pixels.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

/// <summary>
/// Writes and reads the PNGs that the tests work on.
/// </summary>
public static class Png
{
    /// <summary>
    /// Writes a PNG of one colour; frames above 1 add an acTL chunk, as an animated PNG has.
    /// </summary>
    public static string Write(string folder, string name, int width, int height, Color color, int frames = 1)
    {
        var path = Path.Combine(folder, name);
        using (var bitmap = new WriteableBitmap(new PixelSize(width, height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul))
        {
            using (var buffer = bitmap.Lock())
            {
                var row = Enumerable.Repeat((int)color.ToUInt32(), width).ToArray();
                for (int y = 0; y < height; y++)
                    Marshal.Copy(row, 0, buffer.Address + y * buffer.RowBytes, width);
            }
            bitmap.Save(path);
        }
        if (frames > 1)
        {
            var png = File.ReadAllBytes(path);
            // The chunk goes right after IHDR: 8 signature bytes and IHDR's 25.
            byte[] chunk = [0, 0, 0, 8, .. "acTL"u8, 0, 0, 0, (byte)frames, 0, 0, 0, 0, 0, 0, 0, 0];
            var crc = Crc(chunk.AsSpan(4, 12));
            chunk[16] = (byte)(crc >> 24); chunk[17] = (byte)(crc >> 16); chunk[18] = (byte)(crc >> 8); chunk[19] = (byte)crc;
            File.WriteAllBytes(path, [.. png[..33], .. chunk, .. png[33..]]);
        }
        return path;
    }

    public static uint[] Pixels(Bitmap bitmap)
    {
        var size = bitmap.PixelSize;
        var pixels = new uint[size.Width * size.Height];
        var handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
        try
        {
            bitmap.CopyPixels(new PixelRect(size), handle.AddrOfPinnedObject(), pixels.Length * 4, size.Width * 4);
        }
        finally
        {
            handle.Free();
        }
        return pixels;
    }

    private static uint Crc(ReadOnlySpan<byte> data)
    {
        uint crc = ~0u;
        foreach (var b in data)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
                crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
        }
        return ~crc;
    }
}
