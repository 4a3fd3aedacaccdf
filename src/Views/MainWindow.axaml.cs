/*
 * Code-behind for the main window: it creates the view model, puts a project header at the front
 * of the toolbar, and gives the atlas preview drag panning, wheel zoom that holds the point under
 * the cursor, and an outline around a sprite found by double-tapping the sprite list. Panning
 * records the pointer position and scroll offsets on a left-button press and applies the distance
 * moved on each move until release. Zoom sets the view model's Scale, then posts the new offsets
 * to the dispatcher. The outline is redrawn when the preview image or Scale changes, and a new
 * image drops it.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using AtlasGenerator.ViewModels;

namespace AtlasGenerator.Views;

public partial class MainWindow : Window
{
    // Pan + zoom state
    private const double MinZoom = MainViewModel.MinZoom;
    private const double MaxZoom = MainViewModel.MaxZoom;
    private const double ZoomStep = MainViewModel.ZoomStep;

    /// <summary>
    /// True from a left-button press on the preview until the next release; pointer moves do
    /// nothing otherwise.
    /// </summary>
    private bool _panning;
    /// <summary>
    /// Pointer position at the press, in window coordinates, and the offsets at that moment; each
    /// move is measured from these, not from the previous move.
    /// </summary>
    private Avalonia.Point _panStart;
    private double _panHOrigin;
    private double _panVOrigin;

    private readonly MainViewModel _vm;
    // The sprite whose place the preview outlines, until the atlas is generated again or cleared.
    private SpriteItem? _located;

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _vm = new MainViewModel { Storage = StorageProvider };
        ToolbarPanel.Children.Insert(0, BuildProjectHeader());
        // Keeps the view model's copy of the visible area current on every scroll change.
        PreviewScroll.ScrollChanged += (_, _) => _vm.PreviewViewport = PreviewScroll.Viewport;
        // Tunnelling, the wheel reaches the container before the scroll viewer can scroll with it.
        PreviewContainer.AddHandler(PointerWheelChangedEvent, OnPreviewPointerWheelChanged, RoutingStrategies.Tunnel);
        _vm.PropertyChanged += (_, e) =>
        {
            // Clearing before the redraw below means a new image removes the outline instead of
            // drawing it at a stale place.
            if (e.PropertyName == nameof(MainViewModel.PreviewImage)) _located = null;
            if (e.PropertyName is nameof(MainViewModel.PreviewImage) or nameof(MainViewModel.Scale)) DrawOutline();
        };
    }

    private void SpriteList_DoubleTapped(object? sender, TappedEventArgs e)
    {
        if (_vm.SelectedSprite?.Place is not { } place) return;
        _located = _vm.SelectedSprite;
        DrawOutline();
        // Centres the sprite in the visible area; the scroll viewer keeps the offset in range.
        var centre = place.ToRect(1).Center * _vm.Scale;
        PreviewScroll.Offset = new Avalonia.Vector(centre.X - PreviewScroll.Viewport.Width / 2,
                                                   centre.Y - PreviewScroll.Viewport.Height / 2);
    }

    private void DrawOutline()
    {
        SelectionOverlay.Children.Clear();
        if (_located?.Place is not { } place) return;
        // The atlas rectangle is multiplied by Scale so the outline lines up with the zoomed
        // preview.
        var rect = place.ToRect(1) * _vm.Scale;
        var outline = new Rectangle
        {
            Width = rect.Width,
            Height = rect.Height,
            Stroke = (IBrush?)this.FindResource("BrandAccentBrush"),
            StrokeThickness = 2
        };
        Canvas.SetLeft(outline, rect.X);
        Canvas.SetTop(outline, rect.Y);
        SelectionOverlay.Children.Add(outline);
    }

    private void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var pt = e.GetCurrentPoint(PreviewContainer);
        if (!pt.Properties.IsLeftButtonPressed) return;

        _panning      = true;
        _panStart     = e.GetPosition(this);
        _panHOrigin   = PreviewScroll.Offset.X;
        _panVOrigin   = PreviewScroll.Offset.Y;
        // Capture keeps move and release events coming to the container while the pointer is
        // outside it.
        e.Pointer.Capture(PreviewContainer);
    }

    private void OnPreviewPointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_panning) return;

        var pos = e.GetPosition(this);
        // Dragging right gives a negative dx, so the content follows the pointer: moving 30 px
        // right from an origin of 100 sets the offset to 70.
        double dx = _panStart.X - pos.X;
        double dy = _panStart.Y - pos.Y;

        // The offsets are in the same screen pixels as the pointer's movement, at every zoom.
        // Max applies last, so content smaller than the viewport pins the offset at 0.
        PreviewScroll.Offset = PreviewScroll.Offset.WithX(Math.Max(0, Math.Min(
            PreviewScroll.Extent.Width  - PreviewScroll.Viewport.Width,
            _panHOrigin + dx)));
        PreviewScroll.Offset = PreviewScroll.Offset.WithY(Math.Max(0, Math.Min(
            PreviewScroll.Extent.Height - PreviewScroll.Viewport.Height,
            _panVOrigin + dy)));
    }

    private void OnPreviewPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _panning = false;
    }

    private void OnPreviewPointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        var pos   = e.GetPosition(PreviewScroll);
        // A positive delta zooms in; zero or negative divides by ZoomStep and zooms out.
        double delta = e.Delta.Y > 0 ? ZoomStep : (1.0 / ZoomStep);
        double ns    = Math.Clamp(_vm.Scale * delta, MinZoom, MaxZoom);

        // pos is within the visible area; the offsets aim to keep the atlas point there under the
        // cursor.
        double scaleFactor = ns / _vm.Scale;
        // Example: Scale 1 to 2 gives factor 2; with offset 100 and the cursor at 50, atlas point
        // 150 moves to 300, and 300 − 50 = 250 = 100·2 + 50·1.
        double newHOff = PreviewScroll.Offset.X * scaleFactor
                       + pos.X * (scaleFactor - 1);
        double newVOff = PreviewScroll.Offset.Y * scaleFactor
                       + pos.Y * (scaleFactor - 1);

        _vm.Scale = ns;

        // Posted at Render priority so the clamp reads the extent after the new Scale is applied,
        // not the old one.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            PreviewScroll.Offset = PreviewScroll.Offset.WithX(Math.Max(0,
                Math.Min(PreviewScroll.Extent.Width  - PreviewScroll.Viewport.Width,  newHOff)));
            PreviewScroll.Offset = PreviewScroll.Offset.WithY(Math.Max(0,
                Math.Min(PreviewScroll.Extent.Height - PreviewScroll.Viewport.Height, newVOff)));
        }, Avalonia.Threading.DispatcherPriority.Render);

        // Handled so the scroll viewer does not also scroll with the wheel.
        e.Handled = true;
    }
}
