/*
 * Popup for attaching treatments to one appointment and for adding or deleting treatment types. It
 * lists every global treatment with Selected cleared, refilters them by name prefix as the user
 * types, and collects ticked rows in Selected_Treatments. Close links the still-ticked ones to the
 * appointment and saves. New types are saved to Globals.DB at once, and deleting one reloads
 * Globals.Treatments.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Doctor.BussinessModel;

namespace Doctor.Interface
{
    /// <summary>
    /// Interaction logic for Treatments.xaml
    /// </summary>
    public partial class Treatments : UserControl
    {
        public BussinessModel.Appointment __Appointment;
        public ObservableCollection<BussinessModel.Treatment> Searched_Treatments = new ObservableCollection<BussinessModel.Treatment>();
        public ObservableCollection<BussinessModel.Treatment> Selected_Treatments = new ObservableCollection<BussinessModel.Treatment>();
        public Treatments(BussinessModel.Appointment __Appointment)
        {
            InitializeComponent();
            this.__Appointment = __Appointment;
            foreach (var Trt in Globals.Treatments)
            {
                Trt.Selected = false;
                Searched_Treatments.Add(Trt);
            }
            TreatmentListView.ItemsSource = Searched_Treatments;

        }

        public void Close(object sender, RoutedEventArgs e)
        {
            // Distinct is deferred here, so the query runs as the loop walks it. The loop changes
            // only the treatments, not Selected_Treatments.
            IEnumerable<BussinessModel.Treatment> Treatment_Selected = Selected_Treatments.Where(x => x.Selected == true).Distinct();



            foreach (BussinessModel.Treatment Trt in Treatment_Selected)
            {

                // Skips treatments already linked to this appointment's ID, so repeated Close
                // calls make no duplicate links.
                if (Trt.Appointment_Treatments.Where(x => x.AppointmentID == __Appointment.AppointmentID).Count() <= 0)
                {
                    Appointment_Treatment Link = new Appointment_Treatment { Appointment = __Appointment, Treatment = Trt };
                    Trt.Appointment_Treatments.Add(Link);
                    __Appointment.Treatments.Add(Link);
                }

            }

            Globals.DB.SaveChanges();

            Globals.__Main_Window.remove_popup_screen(this);
        }

        private void Search_Treatment(object sender, TextChangedEventArgs e)
        {



            Search((sender as TextBox).Text);

        }
        private void Search(string TrtName)
        {
            try
            {


                // Where is deferred, so a null TreatmentName throws inside the loop after Clear,
                // and the catch then leaves the list partly filled. StartsWith is case-sensitive,
                // and an empty text matches all names.
                IEnumerable<BussinessModel.Treatment> searched_Treatment =
                Globals.Treatments.Where(x =>
                x.TreatmentName.StartsWith(TrtName)
                );

                Searched_Treatments.Clear();
                foreach (BussinessModel.Treatment Trt in searched_Treatment)
                {

                    Searched_Treatments.Add(Trt);


                }
            }
            catch { }
        }

        private void Add_Treatment(object sender, RoutedEventArgs e)
        {
            if (TreatmentName.Text != "")
            {
                // Unlike the investigation popup, this duplicate check is case-sensitive, so
                // "Rest" and "rest" can both be added.
                if (Globals.Treatments.Where(x=>x.TreatmentName==TreatmentName.Text).Count()<=0)
                {
                    Doctor.BussinessModel.Treatment newTreatment = new Doctor.BussinessModel.Treatment { TreatmentName = TreatmentName.Text, Selected = true };
                    Globals.Treatments.Add(newTreatment);
                    // Added both to the in-memory list and to the database context's Treatments,
                    // so SaveChanges writes it and the search below finds it.
                    Globals.DB.Treatments.Add(newTreatment);

                    Globals.DB.SaveChanges();
                    Search(newTreatment.TreatmentName);
                }

            }
        }

       
        private void Delete_Treatments_for_ever(object sender, RoutedEventArgs e)
        {

            // The dialog defaults to No, so pressing Enter keeps the treatment.
            if (MessageBox.Show("Are you sure, you wana delete this treatment type?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                try
                {
                    var Delete_Button = sender as Button;
                    var Trt = Delete_Button.DataContext as BussinessModel.Treatment;
                    Globals.DB.Treatments.Remove(Trt);
                    Globals.DB.SaveChanges();
                    // Globals.Treatments is reloaded after the save and bound directly, replacing
                    // Searched_Treatments as the list's source. Any failure is swallowed.
                    Globals.Load_Treatments();
                    TreatmentListView.ItemsSource = Globals.Treatments;
                }
                catch { }

            }
        }
        /// <summary>
        /// May add the same treatment more than once; Close links each only once.
        /// </summary>
        private void Selecting(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            Doctor.BussinessModel.Treatment Selected_Trt = checkbox.DataContext as Doctor.BussinessModel.Treatment;
            Selected_Treatments.Add(Selected_Trt);

        }
    }
}
