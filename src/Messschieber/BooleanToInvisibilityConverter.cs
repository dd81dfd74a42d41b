/*
 * Maps true to Collapsed, and false or any non-bool input to Visible. Back-conversion treats
 * Collapsed and Hidden as true, and anything else, including non-Visibility values, as false.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace seltemex.messschieber;

public class BooleanToInvisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not bool b)
            return Visibility.Visible;

        return b ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not Visibility v)
            return false;
        
        if (v is Visibility.Collapsed or Visibility.Hidden)
            return true;

        return false;
    }
}
