/*
 * A popup date picker: picking a date looks up patients whose next appointment falls on it. Its
 * close button removes the popup from the main window.
 */
using System.Windows;

namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for Calender.xaml
    /// </summary>
    public partial class Calender : System.Windows.Controls.UserControl
    {
        public Calender()
        {
            InitializeComponent();
        }

        private void Date_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedDate is null when the selection is cleared, and then the lookup is skipped.
            if (AppointmentCalendar.SelectedDate.HasValue)
                Globals.Load_NextMetting_patients(AppointmentCalendar.SelectedDate.Value);
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.remove_popup_screen(this);
        }
    }
}
