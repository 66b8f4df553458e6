/*
 * Shows the shared Globals.All_patients collection in a grid, bound once when the control is
 * built.
 */
using System.Windows;
using System.Windows.Controls;
using Doctor.BussinessModel;


namespace Doctor.Interface
{
    /// <summary>
    /// Interaction logic for PatientList.xaml
    /// </summary>
    public partial class PatientList : UserControl
    {
      

        public PatientList()
        {
            InitializeComponent();
            PatientGrid.ItemsSource = Globals.All_patients;
        }

      
    }
}
