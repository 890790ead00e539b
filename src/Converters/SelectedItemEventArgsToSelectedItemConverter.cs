using System;
using System.Globalization;
using Xamarin.Forms;

namespace Quatefen
{
    /// <summary>
    /// Turns a list's ItemTapped event arguments into the tapped item, for the lists'
    /// InvokeCommandAction.
    /// </summary>
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => (value as ItemTappedEventArgs)?.Item;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
