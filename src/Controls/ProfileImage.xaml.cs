/*
 * Lets the user choose an image file through a standard open-file dialog and shows it as the
 * profile picture.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for ProfileImage.xaml
    /// </summary>
    public partial class ProfileImage : UserControl
    {
        public ProfileImage()
        {
            InitializeComponent();
            // Copies only the DataContext present at construction; a value assigned later is not
            // passed on by this line.
            this.ProfilePicture.DataContext = this.DataContext;
        }

        public void LoadImage(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog() == true)
            {
                this.ProfilePicture.Source = new BitmapImage(new Uri(openFileDialog.FileName));
            }
        }
    }
}
