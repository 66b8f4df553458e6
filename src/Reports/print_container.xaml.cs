/*
 * Popup that prints one appointment: it shows the patient's details with that visit's age and
 * lists the appointment's investigations, and removes itself through the main window.
 */
using Doctor.BussinessModel;
using System.Windows;
using System.Windows.Controls;

namespace Doctor.Reports
{
    /// <summary>
    /// Interaction logic for Print_Container.xaml
    /// </summary>
    public partial class Print_Container : UserControl
    {
        private Patient Patient { get; set; }
        private Appointment Appointment { get; set; }
        public Print_Container(Patient patient, Appointment appointment)
        {
            this.Patient = patient;
            this.Appointment = appointment;
            InitializeComponent();
            // Writes the visit's age into the shared Patient object, so the patient keeps this
            // value after the popup closes.
            this.Patient.Age = appointment.age;
            // A missing ageInd gives 0; one that is not a whole number throws FormatException.
            this.Patient.ageInd = System.Convert.ToInt32(appointment.ageInd);
            this.PatientDiv.DataContext = this.Patient;
            this.InvestigationDiv.ItemsSource = this.Appointment.Investigations;
        }

        public void Close(object sender,RoutedEventArgs e)
        {
            Globals.__Main_Window.remove_popup_screen(this);
        }
    }
}
