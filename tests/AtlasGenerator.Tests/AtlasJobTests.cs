/*
 * Tests MainViewModel's sprite jobs on real PNG files that Png.Write puts in a temporary folder:
 * adding, removing and clearing, packing, export and frame counts. Each test drives the view model
 * through its public methods or generated commands, then checks the sprite list, the atlas figures
 * and the files written.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using AtlasGenerator.ViewModels;
using Xunit;

namespace AtlasGenerator.Tests;

public class AtlasJobTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and a fresh view
    /// model.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly MainViewModel _vm = new();

    [AvaloniaFact]
    public void Adding_files_and_a_folder_skips_what_is_not_an_image()
    {
        var red = Png.Write(_folder, "red.png", 20, 10, Colors.Red);
        var broken = Path.Combine(_folder, "broken.png");
        // Text under a .png name fails to decode, so AddFiles skips it and keeps the others in
        // order.
        File.WriteAllText(broken, "not a picture");
        var blue = Png.Write(_folder, "blue.png", 8, 30, Colors.Blue);

        _vm.AddFiles([red, broken, blue]);
        Assert.Equal(["red.png", "blue.png"], _vm.Sprites.Select(s => s.FileName));
        Assert.Equal("20 × 10", _vm.Sprites[0].Dimensions);
        Assert.Equal(2, _vm.SpriteCount);

        var folder = Directory.CreateDirectory(Path.Combine(_folder, "heroes")).FullName;
        Png.Write(folder, "walk.png", 4, 4, Colors.Lime);
        Png.Write(folder, "idle.png", 4, 4, Colors.Lime);
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a sprite");
        // Only *.png files are read, so notes.txt is left out. The two found are sorted by name,
        // idle before walk, and go after the sprites already listed.
        _vm.AddFolderFiles(folder);
        Assert.Equal(["red.png", "blue.png", "idle.png", "walk.png"], _vm.Sprites.Select(s => s.FileName));
        Assert.Equal("heroes", _vm.CurrentProject);
    }

    [AvaloniaFact]
    public void Remove_takes_the_selected_sprite_and_Remove_All_clears_the_atlas()
    {
        _vm.AddFiles([Png.Write(_folder, "a.png", 5, 5, Colors.Red), Png.Write(_folder, "b.png", 5, 5, Colors.Blue)]);
        _vm.SelectedSprite = _vm.Sprites[0];
        _vm.RemoveSelectedCommand.Execute(null);
        Assert.Equal(["b.png"], _vm.Sprites.Select(s => s.FileName));

        // Generating first gives Remove All an atlas to clear, so the null check below means
        // something.
        _vm.GenerateCommand.Execute(null);
        _vm.ClearAllCommand.Execute(null);
        Assert.False(_vm.HasSprites);
        Assert.Equal(0, _vm.SpriteCount);
        Assert.Null(_vm.PreviewImage);
        Assert.Equal("0 × 0", _vm.AtlasDimensions);
    }

    [AvaloniaFact]
    public void Generate_packs_every_sprite_apart_by_the_padding_inside_the_atlas()
    {
        // With padding 3 the rows are 73 pixels wide. Taken by height (50, 30, 25, 17, 8, 5), the
        // sprites fill four shelves at y 3, 56, 84 and 95, which gives a 67 × 103 atlas.
        int[][] sizes = [[40, 30], [10, 50], [25, 25], [60, 8], [5, 5], [33, 17]];
        _vm.AddFiles(sizes.Select((s, i) => Png.Write(_folder, $"s{i}.png", s[0], s[1], Colors.Red)));
        _vm.Padding = 3;
        _vm.GenerateCommand.Execute(null);

        var atlas = _vm.PreviewImage!.PixelSize;
        var places = _vm.Sprites.Select(s => s.Place!.Value).ToList();
        Assert.Equal($"{atlas.Width} × {atlas.Height}", _vm.AtlasDimensions);
        Assert.All(places, p => Assert.True(p.X >= 3 && p.Y >= 3 && p.Right <= atlas.Width - 3 && p.Bottom <= atlas.Height - 3));
        // Two places are apart when a gap of at least the padding separates them on either axis.
        foreach (var a in places)
            foreach (var b in places.Where(b => b != a))
                Assert.True(a.Right + 3 <= b.X || b.Right + 3 <= a.X || a.Bottom + 3 <= b.Y || b.Bottom + 3 <= a.Y, $"{a} and {b}");
        // Here 3391 of 6901 pixels are used, so the text reads 49.1%.
        double used = sizes.Sum(s => s[0] * s[1]);
        Assert.Equal((100 * used / (atlas.Width * atlas.Height)).ToString("0.0", CultureInfo.InvariantCulture) + "%", _vm.Efficiency);
    }

    [AvaloniaFact]
    public void Export_writes_a_PNG_holding_each_sprite_where_its_XML_says_and_reports_a_failed_write()
    {
        var colors = new[] { Colors.Red, Colors.Lime, Colors.Blue };
        // Sizes 10 × 20, 17 × 15 and 24 × 10, each in its own colour, so a misplaced sprite shows
        // as a wrong pixel.
        _vm.AddFiles(colors.Select((c, i) => Png.Write(_folder, $"sprite{i}.png", 10 + 7 * i, 20 - 5 * i, c)));
        _vm.GenerateCommand.Execute(null);
        var output = Directory.CreateDirectory(Path.Combine(_folder, "out")).FullName;
        _vm.ExportTo(Path.Combine(output, "level1.png"));

        Assert.Equal("level1", _vm.CurrentProject);
        Assert.StartsWith(_vm.Loc.ExportSuccess, _vm.OutputFilename);
        var xml = XElement.Load(Path.Combine(output, "level1.xml"));
        using var png = new Bitmap(Path.Combine(output, "level1.png"));
        var pixels = Png.Pixels(png);
        Assert.Equal("level1.png", (string?)xml.Attribute("imagePath"));
        Assert.Equal(png.PixelSize.Width, (int)xml.Attribute("width")!);
        Assert.Equal(png.PixelSize.Height, (int)xml.Attribute("height")!);
        var subTextures = xml.Elements("SubTexture").ToList();
        Assert.Equal(3, subTextures.Count);
        for (int i = 0; i < 3; i++)
        {
            var sub = subTextures[i];
            Assert.Equal($"sprite{i}", (string?)sub.Attribute("name"));
            int x = (int)sub.Attribute("x")!, y = (int)sub.Attribute("y")!;
            int w = (int)sub.Attribute("width")!, h = (int)sub.Attribute("height")!;
            Assert.Equal((10 + 7 * i, 20 - 5 * i), (w, h));
            // The expected colour comes from the sprite's own bitmap, read through the same Pixels
            // helper as the atlas.
            var color = Png.Pixels(_vm.Sprites[i].Thumbnail)[0];
            for (int py = y; py < y + h; py++)
                for (int px = x; px < x + w; px++)
                    Assert.Equal(color, pixels[py * png.PixelSize.Width + px]);
            // The row just above each sprite lies in the padding and stays fully transparent.
            Assert.Equal(0u, pixels[(y - 1) * png.PixelSize.Width + x]);
        }

        // No folder named missing exists, so the write fails and the status text starts with the
        // error message.
        _vm.ExportTo(Path.Combine(_folder, "missing", "level2.png"));
        Assert.StartsWith(_vm.Loc.ExportError, _vm.OutputFilename);
    }

    [AvaloniaFact]
    public void Frame_count_is_the_acTL_count_of_an_animated_PNG_and_1_otherwise()
    {
        // Only run.png gets an acTL chunk, with 12 frames; still.png falls back to one frame.
        _vm.AddFiles([Png.Write(_folder, "run.png", 6, 6, Colors.Red, frames: 12), Png.Write(_folder, "still.png", 6, 6, Colors.Red)]);
        Assert.Equal([12, 1], _vm.Sprites.Select(s => s.FrameCount));
    }
}
