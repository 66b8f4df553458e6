/*
 * Drives a form for entering a new patient or editing existing ones, with a patient panel and an
 * appointment panel bound through setDataContext. Patient and the two index fields hold the
 * current position: PatientIndex points into Globals.Current_Patients and AppointmentIndex into
 * Patient.Appointments, and every navigation handler updates an index together with the matching
 * DataContext. Save and Remove write through the shared Globals.DB context. Other handlers open
 * popups on the main window for investigations, treatments, printing, search and images, passing
 * the current patient and appointment.
 */
using Doctor.BussinessModel;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Doctor.Interface
{
    /// <summary>
    /// Interaction logic for the input patient control
    /// </summary>
    /// 
    public partial class InputPatient : UserControl
    {
        public Patient Patient { get; set; }
        public InputMode Mode { get; set; }

        /// <summary>
        /// Binds the patient panel to Patient and the appointment panel to its last appointment.
        /// The patient must have at least one appointment, because Last() throws on an empty list,
        /// which is why new patients are built with one.
        /// </summary>
        private void setDataContext()
        {
            PatientDiv.DataContext = Patient;
            AppointmentDiv.DataContext = Patient.Appointments.Last();
            AppointmentIndex = Patient.Appointments.Count - 1;
        }
        /// <summary>
        /// Positions of the shown patient in Globals.Current_Patients and of the shown appointment
        /// in Patient.Appointments; the appointment handlers and the print and popup calls read
        /// AppointmentIndex.
        /// </summary>
        int PatientIndex = 0, AppointmentIndex = 0;
        /// <summary>
        /// Starts in new-patient mode with a blank patient holding one appointment dated today.
        /// Patient navigation and the investigation and treatment add buttons are disabled in this
        /// mode.
        /// </summary>
        public InputPatient()
        {
            InitializeComponent();

            Patient = new Patient();

            Appointment app = new Appointment();
            app.AppointmentDate = DateTime.Today;

            Patient.Appointments.Add(app);

            Mode = InputMode.InputNewPatient;
            Navigator.IsEnabled = false;
            Patient.BirthDate = DateTime.Today;
            AddInvestigationButton.IsEnabled = false;
            AddTreatmentButton.IsEnabled = false;
            setDataContext();
        }

        /// <summary>
        /// Edit mode binds the given patient as it is; PatientIndex keeps its default of 0.
        /// </summary>
        public InputPatient(Patient patient)
        {
            InitializeComponent();

            Patient = patient;
            Mode = InputMode.EditExistingPatient;
            setDataContext();
        }

        #region Actions for Images

        /// <summary>
        /// Reads the chosen image file and stores its bytes on Patient.Image as a Base64 string in
        /// the file's own format, e.g. 3 bytes become 4 characters. A cancelled dialog or
        /// unreadable file lands in the catch block, which reports the error and stops the progress
        /// indicator.
        /// </summary>
        public void LoadImage(object sender, RoutedEventArgs e)
        {
            try
            {
                ProfileLoadWaitingProgress.IsIndeterminate = true;

                OpenFileDialog fileDialog = new OpenFileDialog();
                fileDialog.ShowDialog();

                using (System.Drawing.Image image = System.Drawing.Image.FromFile(fileDialog.FileName))
                using (MemoryStream memory = new MemoryStream())
                {
                    image.Save(memory, image.RawFormat);
                    byte[] bitmapData = memory.ToArray();
                    string Base64String = Convert.ToBase64String(bitmapData);
                    Patient.Image = Base64String;
                }
                ProfileLoadWaitingProgress.IsIndeterminate = false;

            }
            catch (Exception Error)
            {
                MessageBox.Show(Error.Message + " From Loading");
                ProfileLoadWaitingProgress.IsIndeterminate = false;
            }
        }

        #endregion

        #region  Actions for little commands
        /// <summary>
        /// New patients are added to the context and saved. The form is then reset to a fresh blank
        /// patient with one appointment dated today, so the next entry can start at once, and the
        /// global patient lists are reloaded. In edit or show mode only SaveChanges runs, writing
        /// the changes made through the bindings.
        /// </summary>
        public void Save(object sender, RoutedEventArgs e)
        {
            try
            {
                switch (Mode)
                {
                    case InputMode.InputNewPatient:
                        // Taken before Patient is replaced, so the snackbar names the patient just
                        // saved, not the blank one.
                        string SavedName = Patient.Name;
                        Globals.DB.Patients.Add(Patient);
                        Globals.DB.SaveChanges();

                        Patient = new Patient();
                        Patient.BirthDate = DateTime.Today;
                        Appointment APP = new Appointment();
                        APP.AppointmentDate = DateTime.Today;
                        Patient.Appointments.Add(APP);

                        setDataContext();
                        Globals.Load_Patients();

                        Snack.MessageQueue.Enqueue("Patient " + SavedName + " saved successfully");

                        break;
                    case InputMode.EditExistingPatient:
                    case InputMode.ShowPatientInformation:
                        Globals.DB.SaveChanges();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception Error)
            {
                MessageBox.Show(Error.Message + Error.InnerException);
            }
            SavingProgressBar.IsIndeterminate = false;

            
        }

        /// <summary>
        /// After the user confirms, removes the patient from the context and both global lists,
        /// saves, and jumps to the first remaining patient. If Current_Patients is then empty,
        /// First() throws and the catch shows its message.
        /// </summary>
        public void Remove(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Patient :(" + Patient.Name + ") will be deleted! and cannot undo the remove, \n Are you sure ? ", "Caution", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    Globals.DB.Patients.Remove(Patient);
                    Globals.All_patients.Remove(Patient);
                    Globals.Current_Patients.Remove(Patient);

                    Globals.DB.SaveChanges();
                    PatientIndex = 0;
                    Patient = Globals.Current_Patients.First();
                    setDataContext();
                }
            }
            catch (Exception ERR)
            {
                MessageBox.Show(ERR.Message);
            }

        }
        #endregion

        #region Navigation between patients
        public void First(object sender, RoutedEventArgs e)
        {
            PatientIndex = 0;
            Patient = Globals.Current_Patients.First();
            setDataContext();
        }
        /// <summary>
        /// Moves back one patient only when not already at index 0. setDataContext runs either way,
        /// so at the start it just rebinds the same patient.
        /// </summary>
        public void Prevoius(object sender, RoutedEventArgs e)
        {
            if (PatientIndex > 0)
            {
                PatientIndex--;
                Patient = Globals.Current_Patients.ElementAt(PatientIndex);
                Load_Appointment();
            }
            setDataContext();

        }
        /// <summary>
        /// Moves forward only while PatientIndex is below Count - 1; with 3 patients, index 2 stays
        /// at 2. Like Prevoius, it rebinds in both cases.
        /// </summary>
        public void Next(object sender, RoutedEventArgs e)
        {
            if (PatientIndex < Globals.Current_Patients.Count - 1)
            {
                PatientIndex++;
                Patient = Globals.Current_Patients.ElementAt(PatientIndex);
                Load_Appointment();
            }
            setDataContext();

        }
        /// <summary>
        /// Last() throws when Current_Patients is empty; this handler has no catch.
        /// </summary>
        public void Last(object sender, RoutedEventArgs e)
        {
            PatientIndex = Globals.Current_Patients.Count - 1;
            Patient = Globals.Current_Patients.Last();
            setDataContext();

        }
        #endregion

        #region Commands To deal with Appointments
        /// <summary>
        /// Shows the newest appointment of the current patient. Navigation calls it before
        /// setDataContext, which binds the same appointment again.
        /// </summary>
        public void Load_Appointment()
        {
            try
            {
                AppointmentDiv.DataContext = Patient.Appointments.Last();
                AppointmentIndex = Patient.Appointments.Count - 1;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }
        }
        /// <summary>
        /// Adds an appointment dated today, saves, and shows it as the last entry, so
        /// AppointmentIndex becomes Count - 1.
        /// </summary>
        public void Add_Appointment(object sender, RoutedEventArgs e)
        {
            try
            {
                Appointment App = new Appointment();
                App.AppointmentDate = DateTime.Today;
                Patient.Appointments.Add(App);

                Globals.DB.SaveChanges();
                AppointmentDiv.DataContext = Patient.Appointments.Last();
                AppointmentIndex = Patient.Appointments.Count - 1;
            }

            catch (Exception err)
            {
                MessageBox.Show(err.Message);
            }

        }

        /// <summary>
        /// The bounds checks keep AppointmentIndex inside 0..Count-1; at either end the button does
        /// nothing.
        /// </summary>
        public void Next_Appoint(object sender, RoutedEventArgs e)
        {
            if (AppointmentIndex < Patient.Appointments.Count - 1)
            {
                AppointmentIndex++;
                AppointmentDiv.DataContext = Patient.Appointments[AppointmentIndex];
            }
        }
        public void Previous_Appoint(object sender, RoutedEventArgs e)
        {
            if (AppointmentIndex > 0)
            {
                AppointmentIndex--;
                AppointmentDiv.DataContext = Patient.Appointments[AppointmentIndex];
            }
        }
        public void Last_Appoint(object sender, RoutedEventArgs e)
        {
            AppointmentDiv.DataContext = Patient.Appointments.Last();
            AppointmentIndex = Patient.Appointments.Count - 1;
        }
        public void First_Appoint(object sender, RoutedEventArgs e)
        {
            AppointmentDiv.DataContext = Patient.Appointments.First();
            AppointmentIndex = 0;
        }
        #endregion

        public void Open_Investigation(object sender, RoutedEventArgs e)
        {

            // The appointment panel's DataContext is the appointment shown, so the popup works on
            // that one.
            Appointment A = AppointmentDiv.DataContext as Appointment;
            Globals.__Main_Window.add_popup_screen(new Investigation(A));
        }
        /// <summary>
        /// The clicked button's DataContext is the investigation link of its row. Removing that
        /// link and saving takes the investigation off the appointment.
        /// </summary>
        public void Delete_Investigations(object sender, RoutedEventArgs e)
        {
            Button deleteButton = sender as Button;
            Appointment_Investigation investigationLink = deleteButton.DataContext as Appointment_Investigation;
            Globals.DB.AInvestigations.Remove(investigationLink);
            Globals.DB.SaveChanges();
        }
        /// <summary>
        /// Passes the appointment at AppointmentIndex, which matches the shown appointment as long
        /// as the navigation handlers keep the index in step.
        /// </summary>
        public void Print_Investigation(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new Reports.Print_Container(Patient, Patient.Appointments[AppointmentIndex]));
        }
        public void Open_Treatments(object sender, RoutedEventArgs e)
        {
            Appointment A = AppointmentDiv.DataContext as Appointment;
            Globals.__Main_Window.add_popup_screen(new Treatments(A));
        }
        /// <summary>
        /// Works like Delete_Investigations, but on the treatment link of the clicked row.
        /// </summary>
        public void Delete_Treatments(object sender, RoutedEventArgs e)
        {
            Button deleteButton = sender as Button;
            Appointment_Treatment treatmentLink = deleteButton.DataContext as Appointment_Treatment;
            Globals.DB.ATreatments.Remove(treatmentLink);
            Globals.DB.SaveChanges();
        }
        public void Print_Treatment(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new Reports.Print_Treatments(Patient, AppointmentIndex));
        }


        #region Search 
        public void Open_Search_Box(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new SearchBox(this));
        }
        /// <summary>
        /// Called with the patient chosen in the search popup, and switches to edit mode. IndexOf
        /// gives -1 when that patient is not in Current_Patients, after which Next moves to index
        /// 0.
        /// </summary>
        public void reset_After_Search(Patient Searched_Patient)
        {
            PatientIndex = Globals.Current_Patients.IndexOf(Searched_Patient);
            Patient = Searched_Patient;
            Mode = InputMode.EditExistingPatient;
            setDataContext();
        }

        #endregion

        public void RedCodeMore(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new Controls.ReadMessageMore(Patient));
        }
        public void Print_Priscribe(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new Reports.Print_Prescribe(Patient, AppointmentIndex));
        }

        public void Echo_Scan(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new EchoInput(Patient, AppointmentIndex));
        }

        public void CaseImages(object sender,RoutedEventArgs e)
        {
            Globals.__Main_Window.add_popup_screen(new CaseImages(Patient, AppointmentIndex));
        }


        /// <summary>
        /// Refuses to delete the only appointment, since setDataContext and Load_Appointment need
        /// at least one. Otherwise it removes the clicked row's appointment, shows the patient's
        /// last appointment, points AppointmentIndex at it, and saves.
        /// </summary>
        private void DeleteAppointment(object sender,RoutedEventArgs e)
        {
            try
            {
                Button deleteButton = sender as Button;
                Appointment a = deleteButton.DataContext as Appointment;
                Patient p = a.Patient;
                if (p.Appointments.Count > 1)
                {
                    p.Appointments.Remove(a);
                    AppointmentDiv.DataContext = p.Appointments.Last();
                    AppointmentIndex = p.Appointments.IndexOf(p.Appointments.Last());
                    Globals.DB.SaveChanges();
                }
                else
                {
                    MessageBox.Show("There is only one appointment, you can't remove it.", "error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            catch(Exception ec)
            {
                MessageBox.Show(ec.Message); }
        }
    }
}
