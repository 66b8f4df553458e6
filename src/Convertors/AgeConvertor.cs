/*
 * Formats a day count as a display age for WPF bindings. Under 30 days it shows whole days, under
 * 12 thirty-day months it shows months, and otherwise it shows years of twelve such months, both
 * rounded to two decimals. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Doctor.Convertors
{
    public class AgeConvertor : IValueConverter
    {

        object IValueConverter.Convert(
        object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            

            double TotalDays = (Double)value;


            if (TotalDays < 30) //if less than 30 days, show days              
            {
                return string.Format("{0} days", Math.Round(TotalDays));
            }
            else if (TotalDays >= 30)
            {
                // Months are fixed 30-day blocks. For example, 400 days gives 13.33 months, and
                // 400/30/12 rounds to 1.11 years.
                double TotalMonth = TotalDays / 30;
                if (TotalMonth < 12)
                {
                    return string.Format("{0} months", Math.Round(TotalMonth,2));
                }
                else if (TotalMonth >= 12)
                {
                    return string.Format("{0} years", Math.Round(TotalMonth/12,2));
                }


            }
            // Reached only for NaN, where both comparisons fail.
            return null;
        }

        object IValueConverter.ConvertBack(
            object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }


    }
}
