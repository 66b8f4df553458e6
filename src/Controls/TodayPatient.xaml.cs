using System.Windows;
using System.Windows.Controls;

namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for TodayPatient.xaml
    /// </summary>
    public partial class TodayPatient : UserControl
    {
        /// <summary>
        /// Navigation tile; MainWindow opens today's patients when "TodayRecord" is clicked.
        /// </summary>
        public TodayPatient()
        {
            InitializeComponent();
        }
    }
}
