using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace AtlasGenerator.Views;

public partial class MainWindow : Window
{
    // Pan + zoom state
    private const double MinZoom = 0.05;
    private const double MaxZoom = 4.0;

    private bool _panning;
    private Avalonia.Point _panStart;
    private double _panHOrigin;
    private double _panVOrigin;

    private void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var pt = e.GetCurrentPoint(PreviewContainer);
        if (!pt.Properties.IsLeftButtonPressed) return;

        _panning      = true;
        _panStart     = e.GetPosition(this);
        _panHOrigin   = PreviewScroll.HorizontalScrollBarValue;
        _panVOrigin   = PreviewScroll.VerticalScrollBarValue;
        // Capture keeps moves arriving after the pointer leaves the container.
        e.Pointer.Capture(PreviewContainer);
    }

    private void OnPreviewPointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_panning) return;

        var pos = e.GetPosition(this);
        double dx = _panStart.X - pos.X;
        double dy = _panStart.Y - pos.Y;

        // Apply scale correction — screen pixels vs canvas pixels
        double scale = _vm.Scale;
        double correctedDx = dx / scale;
        double correctedDy = dy / scale;

        // Max applies last, so content smaller than the viewport pins the offset at 0.
        PreviewScroll.HorizontalScrollBarValue = Math.Max(0, Math.Min(
            PreviewScroll.Extent.Width  - PreviewScroll.Viewport.Width,
            _panHOrigin + correctedDx));
        PreviewScroll.VerticalScrollBarValue = Math.Max(0, Math.Min(
            PreviewScroll.Extent.Height - PreviewScroll.Viewport.Height,
            _panVOrigin + correctedDy));
    }

    private void OnPreviewPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _panning = false;
    }

    private void OnPreviewPointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        var pos   = e.GetPosition(PreviewGrid);
        double delta = e.Delta.Y > 0 ? 1.15 : (1.0 / 1.15);
        // Each wheel step multiplies or divides zoom by 1.15 within 5–400%: 1.0 → 1.15 → 1.3225.
        double ns    = Math.Clamp(_vm.Scale * delta, MinZoom, MaxZoom);

        // pos is in old-scale grid coordinates; the offsets aim to keep that point under the
        // cursor.
        double scaleFactor = ns / _vm.Scale;
        double newHOff = PreviewScroll.HorizontalScrollBarValue * scaleFactor
                       + pos.X * (scaleFactor - 1);
        double newVOff = PreviewScroll.VerticalScrollBarValue * scaleFactor
                       + pos.Y * (scaleFactor - 1);

        _vm.Scale = ns;

        // Render priority lets layout apply the new scale to the extent first; clamping now would
        // use the old extent.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            PreviewScroll.HorizontalScrollBarValue = Math.Max(0,
                Math.Min(PreviewScroll.Extent.Width  - PreviewScroll.Viewport.Width,  newHOff));
            PreviewScroll.VerticalScrollBarValue = Math.Max(0,
                Math.Min(PreviewScroll.Extent.Height - PreviewScroll.Viewport.Height, newVOff));
        }, Avalonia.Threading.DispatcherPriority.Render);

        // Stops the ScrollViewer from also scrolling on the wheel.
        e.Handled = true;
    }
}
