/*
 * Builds part of the main window's header in code: a 32×32 icon tile beside two text lines bound
 * to the inherited data context. Brushes come from dynamic resources, so they follow later
 * resource changes.
 */
namespace AtlasGenerator.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using AtlasGenerator.Converters;

public partial class MainWindow : Window
{
    private static PercentToDoubleConverter CreatePercentToDoubleConverter()
    {
        return new PercentToDoubleConverter();
    }

    private static Control BuildProjectHeader()
    {
        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };

        var icon = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(4)
        };
        // The `!` indexer turns the extension into a binding on Background, so the tile re-reads
        // "SurfaceLightBrush" whenever that resource changes.
        icon[!Border.BackgroundProperty] = new DynamicResourceExtension("SurfaceLightBrush");
        // Keeps the glyph from drawing outside the 32×32 tile.
        icon.ClipToBounds = true;
        icon.Child = new TextBlock
        {
            Text = "🖼",
            FontSize = 16,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        header.Children.Add(icon);

        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        header.Children.Add(details);

        var title = new TextBlock();
        // The path resolves against the DataContext the header inherits once it is placed in the
        // tree.
        title[!TextBlock.TextProperty] = new Binding("CurrentProject");
        title.FontSize = 13;
        title.FontWeight = FontWeight.Medium;
        details.Children.Add(title);

        var frameInfo = new TextBlock
        {
            FontSize = 11
        };
        frameInfo[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("TextSecondaryBrush");
        // A one-item MultiBinding applies StringFormat, so a FrameCount of 12 shows "12 frames".
        frameInfo[!TextBlock.TextProperty] = new MultiBinding
        {
            StringFormat = "{0} frames",
            Bindings =
            {
                new Binding("SelectedSprite.FrameCount")
            }
        };
        details.Children.Add(frameInfo);

        // The header is returned unattached, so the caller must add it to a parent.
        return header;
    }
}
