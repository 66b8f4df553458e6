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
            // The index must be valid for Patient.Appointments; the visit's age replaces the
            // patient's on the shared object seen by other screens.
            this.Patient.Age = this.Patient.Appointments[this.AppointmentIndex].age;
            // int.Parse throws if this visit's ageInd is empty or not numeric.
            this.Patient.ageInd = int.Parse(this.Patient.Appointments[this.AppointmentIndex].ageInd);
            this.PatientDiv.DataContext = this.Patient;
            this.TreatmentDiv.ItemsSource = this.Patient.Appointments[this.AppointmentIndex].Treatments;
        }
        public void Close(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.remove_popup_screen(this);
        }
    }
}
