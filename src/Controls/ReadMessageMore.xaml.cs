/*
 * Popup that shows one patient and lets the user set the patient's code by clicking coloured
 * borders, then removes itself through the main window.
 */
using Doctor.BussinessModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for ReadMessageMore.xaml
    /// </summary>
    public partial class ReadMessageMore : UserControl
    {
        public ReadMessageMore(Patient patient)
        {
            InitializeComponent();
            this.DataContext = patient;
        }
        public void Close(object sender, RoutedEventArgs e)
        {
            Globals.__Main_Window.remove_popup_screen(this);
        }
        private void Error_Code_Select(object sender, MouseButtonEventArgs e)
        {
            Patient patient = this.DataContext as Patient;
            // Picks the action from the clicked Border's name: Red sets RedCode to 1, Yellow to 2,
            // Gray clears RedCodeMessage but leaves RedCode as it is; any other name does nothing.
            switch (((Border)sender).Name)
            {
                case "Red":
                    patient.RedCode = 1;
                    break;
                case "Yellow":
                    patient.RedCode = 2;
                    break;
                case "Gray":
                    patient.RedCodeMessage = "";
                    break;
            }
        }
    }
}
