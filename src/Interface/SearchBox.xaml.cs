/*
 * Patient search popup tied to an InputPatient form. It starts by listing
 * Globals.Current_Patients, narrows them by a case-insensitive name prefix when searching, and
 * hands the chosen patient to the form's reset_After_Search. Close only removes the popup from the
 * main window.
 */
using System.Windows;
using System.Collections.Generic;
using Doctor.BussinessModel;
using System.Windows.Controls;
using System;
using System.Collections.ObjectModel;

namespace Doctor.Interface
{
    /// <summary>
    /// Interaction logic for SearchBox.xaml
    /// </summary>
    public partial class SearchBox : UserControl
    {
        private List<BussinessModel.Patient> Patients { get; set; } = new List<BussinessModel.Patient>();
        InputPatient __PatintInterface;
        private Patient __Selected_Patient;
        public SearchBox(InputPatient _PatientInterface )
        {
            InitializeComponent();
            __PatintInterface = _PatientInterface;
            this.PatientList.ItemsSource = Globals.Current_Patients;
            

           
        }
        public void Search_Click(object sender, RoutedEventArgs e)
        {


            // A new collection is built and rebound on each search, so Globals.Current_Patients is
            // left unchanged.
            ObservableCollection<BussinessModel.Patient> Patients = new ObservableCollection<BussinessModel.Patient>();

            foreach (BussinessModel.Patient pat in Globals.Current_Patients)
            {
                try
                {
                    // A patient with a null Name throws here, and the empty catch skips that
                    // patient and continues. An empty search text matches every name.
                    if (pat.Name.ToLower().StartsWith(SearchTextBox.Text.ToLower()))
                    {
                        Patients.Add(pat);
                    }
                }
                catch { }
            }

            PatientList.ItemsSource = Patients;

        }
        public void Search_Patient(object sender, RoutedEventArgs e)
        {

        }
        public void Close(object sender, RoutedEventArgs e)
        {
            

            Globals.__Main_Window.remove_popup_screen(this);
        }
        private void Patient_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListView patientList = sender as ListView;
                __Selected_Patient = patientList.SelectedItem as Patient;




                // Null when the selection is cleared or the item is not a Patient, and then the
                // form is left alone.
                if (__Selected_Patient != null)
                {
                    __PatintInterface.reset_After_Search(__Selected_Patient);
                }

            }
            catch (Exception ex)
            {
                string message = string.Format("Error: {0} \n Inner Exeption:{1}", ex.Message, ex.InnerException);
                MessageBox.Show(message);
            }


        }
    }
}
