/*
 * Checks that the language commands retranslate the main window and flip its layout direction, and
 * that the percent converter reads the efficiency text.
 */
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using AtlasGenerator.Converters;
using AtlasGenerator.ViewModels;
using AtlasGenerator.Views;
using Xunit;

namespace AtlasGenerator.Tests;

public class LanguageTests
{
    [AvaloniaFact]
    public void Language_commands_switch_every_text_and_the_layout_direction()
    {
        var window = new MainWindow();
        var vm = (MainViewModel)window.DataContext!;
        var changed = new List<string?>();
        // Records, in order, the property names that the shared Lang raises.
        vm.Loc.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        vm.SetPersianCommand.Execute(null);
        Assert.True(vm.Loc.IsPersian);
        Assert.Equal("تولیدکننده اطلس", window.Title);
        Assert.Equal(FlowDirection.RightToLeft, window.FlowDirection);
        // The empty name at the end tells bindings that every property changed, which refreshes
        // all the texts.
        Assert.Equal(["CurrentLanguage", "IsPersian", "FlowDirection", ""], changed);

        changed.Clear();
        vm.SetPersianCommand.Execute(null);
        // Choosing the language already set raises no change at all.
        Assert.Empty(changed);

        vm.SetEnglishCommand.Execute(null);
        Assert.False(vm.Loc.IsPersian);
        Assert.Equal("Atlas Generator", window.Title);
        Assert.Equal("Add Folder", vm.Loc.AddFolder);
        Assert.Equal(FlowDirection.LeftToRight, window.FlowDirection);
    }

    [Fact]
    public void Percent_converter_reads_the_efficiency_text_and_gives_0_for_other_text()
    {
        var converter = new PercentToDoubleConverter();
        Assert.Equal(73.4, converter.Convert("73.4%", typeof(double), null, CultureInfo.InvariantCulture));
        // Text that is not a number gives 0 rather than an error.
        Assert.Equal(0.0, converter.Convert("n/a", typeof(double), null, CultureInfo.InvariantCulture));
    }
}
