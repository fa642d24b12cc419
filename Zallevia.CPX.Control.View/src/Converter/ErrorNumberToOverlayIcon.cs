/*
 * Turns an integer error number into an overlay icon for bindings. Zero or null gives no icon, 1
 * to 127 gives the warning image, and anything above 127 or negative gives the error image. The
 * conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Zallevia.CPX.Control.View.Converter
{
    public class ErrorNumberToOverlayIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The bound value must be a boxed int; other numeric types fail this cast.
            int i = (int)value;


            if (i == 0)
            {
                return null;
            }

            string relativePath = "Warning.png";
            // For example, 5 stays "Warning.png", while 128 or -1 switch to "Error.png".
            if (i > 127 || i < 0)
            {
                relativePath = "Error.png";
            }
           

            // Get current executing assembly.
            Assembly assm = typeof(ErrorNumberToOverlayIcon).Assembly;
            // A pack URI built from this assembly's name, so the image under Resources loads from
            // this library even when another application hosts it.
            return new BitmapImage(new Uri("pack://application:,,,/" + assm.GetName().Name + ";component/Resources/" + relativePath, UriKind.Absolute));
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
