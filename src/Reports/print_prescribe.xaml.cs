using Doctor.BussinessModel;
using System.Windows;
using System.Windows.Controls;

namespace Doctor.Reports
{
    /// <summary>
    /// Interaction logic for Print_Prescribe.xaml
    /// </summary>
    public partial class Print_Prescribe : UserControl
    {
        private Patient Patient { get; set; }
        private int AppointmentIndex { get; set; }
        public Print_Prescribe(Patient Patient,int AppointmentIndex)
        {
            this.Patient = Patient;
            this.AppointmentIndex = AppointmentIndex;
            InitializeComponent();
            // Patient.Appointments[AppointmentIndex] must exist; an index out of range throws
            // before anything is bound.
            this.Patient.Age = this.Patient.Appointments[this.AppointmentIndex].age;
            // Overwrites the shared patient's age fields with this visit's values; a missing ageInd
            // gives 0, any other that is not an integer fails construction.
            this.Patient.ageInd = System.Convert.ToInt32(this.Patient.Appointments[this.AppointmentIndex].ageInd);
            this.PatientDiv.DataContext = this.Patient;
            // The prescription text binds to the selected appointment, while the patient block
            // binds to the patient.
            this.PrescribeText.DataContext = this.Patient.Appointments[this.AppointmentIndex];
        }
        public void Close(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.remove_popup_screen(this);
        }
    }
}
