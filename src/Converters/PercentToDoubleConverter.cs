using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AtlasGenerator.Converters;

/// <summary>
/// Turns a percentage text such as "73.4%" into 73.4; text it can't read gives 0.
/// </summary>
public class PercentToDoubleConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        double.TryParse((value as string)?.TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out var percent)
            ? percent
            : 0.0;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
