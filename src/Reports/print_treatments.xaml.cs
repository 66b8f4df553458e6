/*
 * Popup that shows a patient's details with the age recorded at one appointment, chosen by its
 * position in the patient's Appointments, and lists that appointment's treatments.
 */
using Doctor.BussinessModel;
using System.Windows;
using System.Windows.Controls;

namespace Doctor.Reports
{
    /// <summary>
    /// Interaction logic for Print_Treatments.xaml
    /// </summary>
    public partial class Print_Treatments : UserControl
    {
        private Patient Patient { get; set; }
        private int AppointmentIndex { get; set; }
        public Print_Treatments(Patient Patient,int AppointmentIndex)
        {
            this.Patient = Patient;
            this.AppointmentIndex = AppointmentIndex;
            InitializeComponent();
            // AppointmentIndex must lie within Appointments, or construction throws; the age
            // copied here stays on the shared Patient object.
            this.Patient.Age = this.Patient.Appointments[this.AppointmentIndex].age;
            // A missing ageInd gives 0; an empty or not numeric one throws.
            this.Patient.ageInd = System.Convert.ToInt32(this.Patient.Appointments[this.AppointmentIndex].ageInd);
            this.PatientDiv.DataContext = this.Patient;
            this.TreatmentDiv.ItemsSource = this.Patient.Appointments[this.AppointmentIndex].Treatments;
        }
        public void Close(object sender, RoutedEventArgs e)
        {
            // Removes this control through the main window's remove_popup_screen.
            Globals.__Main_Window.remove_popup_screen(this);
        }
    }
}
