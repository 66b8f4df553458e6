/*
 * Turns a Base64 string into a WPF BitmapImage for display, and turns a System.Drawing image back
 * into Base64 text. Both directions return null instead of throwing when the input is null, of the
 * wrong type or cannot be decoded.
 */
using System;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Drawing;
namespace Doctor.Convertors
{
    public class ImageToBase64 : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                Byte[] byteBuffer = Convert.FromBase64String((string)value);
                using (MemoryStream memoryStream = new MemoryStream(byteBuffer, 0, byteBuffer.Length))
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad makes EndInit read the whole stream, so the image stays usable after
                    // the using block disposes the MemoryStream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = memoryStream;
                    bitmapImage.EndInit();

                    return bitmapImage;
                }
            }
            catch (Exception)
            {
                return null;
            }




        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            try
            {

                var img = (Image)value;
                using (MemoryStream ms = new MemoryStream())
                {
                    // Saving in the image's RawFormat keeps its original encoding, so the Base64
                    // text holds those encoded bytes.
                    img.Save(ms, img.RawFormat);
                    byte[] imageBytes = ms.ToArray();

                    // Convert byte[] to Base64 String
                    string base64String = Convert.ToBase64String(imageBytes);
                    return base64String;
                }

            }
            catch
            {
                return null;
            }



        }
    }
}
