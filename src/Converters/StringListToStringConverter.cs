/*
 * Turns a list of strings into one block of text for a one-way WPF binding, ending each item with
 * a space and a newline; a null list gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Interrogator.Converters
{
    public class StringListToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            List<string> list = (List<string>) value;
            if (list != null)
            {
                StringBuilder strBuilder = new StringBuilder();

                foreach (string str in list)
                {
                    // For the list a, b the result is "a \nb \n", including the final newline.
                    strBuilder.Append(string.Format("{0} \n",str));
                }

                return strBuilder.ToString();
            }


            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
