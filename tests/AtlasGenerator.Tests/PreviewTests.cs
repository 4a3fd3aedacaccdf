/*
 * Tests the atlas preview in a shown main window: the zoom commands, dragging to scroll, wheel
 * zoom around the cursor and the outline for a double-clicked sprite. Every test starts from the
 * same 904 × 1006 atlas. Settle runs a render tick and the queued UI jobs, so layout and scroll
 * values are current before they are read.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AtlasGenerator.ViewModels;
using AtlasGenerator.Views;
using Xunit;

namespace AtlasGenerator.Tests;

public class PreviewTests
{
    private readonly MainWindow _window = new();
    private readonly MainViewModel _vm;
    private readonly ScrollViewer _scroll;

    /// <summary>
    /// Shows the window with an atlas larger than the preview: a 900 × 900 sprite at (2, 2) and
    /// a 100 × 100 one on the shelf below it.
    /// </summary>
    public PreviewTests()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        _vm = (MainViewModel)_window.DataContext!;
        _vm.AddFiles([Png.Write(folder, "big.png", 900, 900, Colors.Red), Png.Write(folder, "small.png", 100, 100, Colors.Blue)]);
        _vm.GenerateCommand.Execute(null);
        _window.Show();
        _scroll = _window.FindControl<ScrollViewer>("PreviewScroll")!;
        Settle();
    }

    private static void Settle()
    {
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Pointer input goes to the window, so a point in a control's own coordinates is moved into
    /// the window's coordinates.
    /// </summary>
    private Point InWindow(Visual visual, Point point) => visual.TranslatePoint(point, _window)!.Value;

    [AvaloniaFact]
    public void Zoom_commands_step_by_1_15_within_5_and_400_percent_and_Fit_shows_the_whole_atlas()
    {
        _vm.IncreaseZoomCommand.Execute(null);
        Assert.Equal(1.15, _vm.Scale, 6);
        // The atlas is 904 pixels wide, so at zoom 1.15 the canvas is 904 × 1.15 wide.
        Assert.Equal(904 * 1.15, _vm.PreviewCanvasWidth, 6);
        // 1.15 to the tenth power is already above 4, so twenty steps end on the upper clamp, and
        // sixty steps down end on 0.05.
        for (int i = 0; i < 20; i++) _vm.IncreaseZoomCommand.Execute(null);
        Assert.Equal(4.0, _vm.Scale);
        for (int i = 0; i < 60; i++) _vm.DecreaseZoomCommand.Execute(null);
        Assert.Equal(0.05, _vm.Scale);
        _vm.ResetZoomCommand.Execute(null);
        Assert.Equal(1.0, _vm.Scale);

        _vm.FitToScreenCommand.Execute(null);
        Settle();
        var viewport = _scroll.Viewport;
        // Fit takes the smaller ratio, so one canvas side fills the viewport and the other stays
        // within it.
        Assert.Equal(Math.Min(viewport.Width, viewport.Height), Math.Max(_vm.PreviewCanvasWidth, _vm.PreviewCanvasHeight), 3);
        Assert.True(_vm.PreviewCanvasWidth <= viewport.Width + 0.5 && _vm.PreviewCanvasHeight <= viewport.Height + 0.5);
    }

    [AvaloniaFact]
    public void Dragging_moves_the_atlas_with_the_pointer_when_zoomed()
    {
        _vm.Scale = 2;
        Settle();
        _scroll.Offset = new Vector(300, 300);
        var start = InWindow(_scroll, new Point(200, 200));

        _window.MouseDown(start, MouseButton.Left);
        _window.MouseMove(start + new Point(-80, 50));
        _window.MouseUp(start + new Point(-80, 50), MouseButton.Left);

        // The atlas follows the pointer: moving 80 left and 50 down adds 80 to X and takes 50 from
        // Y.
        Assert.Equal(new Vector(380, 250), _scroll.Offset);
    }

    [AvaloniaFact]
    public void Wheel_zoom_keeps_the_point_under_the_cursor_when_scrolled()
    {
        _scroll.Offset = new Vector(100, 120);
        var cursor = new Point(200, 150);
        // This is the atlas pixel under the cursor: (100 + 200, 120 + 150) / 1 = (300, 270).
        var before = (_scroll.Offset + cursor) / _vm.Scale;

        _window.MouseWheel(InWindow(_scroll, cursor), new Vector(0, 1));
        Settle();

        Assert.Equal(1.15, _vm.Scale, 6);
        // At zoom 1.15 that same pixel stays under the cursor only with an offset of about (145,
        // 160.5).
        var after = (_scroll.Offset + cursor) / _vm.Scale;
        Assert.Equal(before.X, after.X, 3);
        Assert.Equal(before.Y, after.Y, 3);
    }

    [AvaloniaFact]
    public void Double_clicking_a_sprite_outlines_its_place_at_the_zoom_and_brings_it_into_view()
    {
        _vm.Scale = 2;
        Settle();
        var list = _window.GetVisualDescendants().OfType<ListBox>().Single();
        // The second list entry is small.png, placed at (2, 904) as a 100 × 100 sprite.
        var item = (Control)list.ContainerFromIndex(1)!;
        var point = InWindow(item, new Point(20, 20));
        _window.MouseDown(point, MouseButton.Left);
        _window.MouseUp(point, MouseButton.Left);
        _window.MouseDown(point, MouseButton.Left);
        _window.MouseUp(point, MouseButton.Left);
        Settle();

        var overlay = _window.FindControl<Canvas>("SelectionOverlay")!;
        var outline = Assert.IsType<Rectangle>(Assert.Single(overlay.Children));
        // At zoom 2 its place doubles to (4, 1808, 200, 200), and the outline's centre (104, 1908)
        // must lie inside the scrolled view.
        Assert.Equal(new Rect(4, 1808, 200, 200), new Rect(Canvas.GetLeft(outline), Canvas.GetTop(outline), outline.Width, outline.Height));
        Assert.True(new Rect(_scroll.Offset.X, _scroll.Offset.Y, _scroll.Viewport.Width, _scroll.Viewport.Height).Contains(new Point(104, 1908)));

        // Changing the zoom redraws the outline at once, halved to (1, 452, 50, 50); generating
        // again removes it.
        _vm.Scale = 0.5;
        outline = Assert.IsType<Rectangle>(Assert.Single(overlay.Children));
        Assert.Equal(new Rect(1, 452, 50, 50), new Rect(Canvas.GetLeft(outline), Canvas.GetTop(outline), outline.Width, outline.Height));
        _vm.GenerateCommand.Execute(null);
        Assert.Empty(overlay.Children);
    }
}
