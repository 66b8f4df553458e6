using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Doctor;
using Doctor.BussinessModel;
using Microsoft.Win32;
using Microsoft.EntityFrameworkCore;
namespace Doctor.Interface
{
	/// <summary>
	/// Interaction logic for CaseImages.xaml
	/// </summary>
	public partial class CaseImages : UserControl
	{
		private Patient Patient { get; set; }
		private int AppointmentIndex { get; set; }
		public CaseImages(Patient Patient, int AppointmentIndex)
		{
			this.Patient = Patient;
			this.AppointmentIndex = AppointmentIndex;
			this.InitializeComponent();
			// The list shows the appointment's own Images collection, so Add and Delete change it
			// directly and nothing is written to the database until Close calls SaveChanges.
			this.ImageList.ItemsSource = this.Patient.Appointments[this.AppointmentIndex].Images;
			
		}
		public void Add(object sender, RoutedEventArgs e)
		{
			try
			{
				OpenFileDialog op = new OpenFileDialog();
				op.Multiselect = true;
				// If the dialog is cancelled, FileNames is empty and the loop adds nothing.
				op.ShowDialog();
				String[] ImgFileName = op.FileNames;
				foreach (String ele_IMG in ImgFileName)
				{
					// The file is re-encoded in its own format and stored as a Base64 string in a
					// TEXT column; a file that is not a readable image is reported and skipped.
					try
					{
					using (System.Drawing.Image SourceImage = System.Drawing.Image.FromFile(ele_IMG))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        SourceImage.Save(ms, SourceImage.RawFormat);
                        byte[] imageBytes = ms.ToArray();
                        string base64String = Convert.ToBase64String(imageBytes);
                        Images img = new Images();
                        img.Image = base64String;
                        // The entity is tracked through the appointment's collection; its
                        // AppointmentID is filled in when the context saves.
                        Patient.Appointments[AppointmentIndex].Images.Add(img);
                    }
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message);
					}
				}
			}
			catch { }
		}
		public void Close(object sender, RoutedEventArgs e)
		{
			Mouse.SetCursor(Cursors.Wait);
			try
			{
				// Every pending change in the shared context is saved here, not only images; a
				// failed save is reported, and the changes stay pending in memory.
				Globals.DB.SaveChanges();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			Globals.__Main_Window.remove_popup_screen(this);
			Mouse.SetCursor(Cursors.Arrow);
			
		}
		public void itemMouseClicked(object sender, MouseButtonEventArgs e)
		{
			try
			{
				System.Windows.Controls.Image thumbnail = sender as System.Windows.Controls.Image;
				// Shows the clicked thumbnail in the large preview by handing its Images entity to
				// biImage, whose Source binds to Image.
				Images image = thumbnail.DataContext as Images;
				this.biImage.DataContext = image; 
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		public void Delete(object sender,RoutedEventArgs e)
		{
            try
            {
                System.Windows.Controls.Button deleteButton = sender as System.Windows.Controls.Button;
                Images image = deleteButton.DataContext as Images;
                // Removing the item from the collection only marks the row for deletion when Close
                // saves; if the shared context is saved elsewhere first, the removal goes out
                // then.
                this.Patient.Appointments[AppointmentIndex].Images.Remove(image);
                 
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
		}
	}
}
