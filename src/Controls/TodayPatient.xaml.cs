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
        /// Placeholder panel with an empty grid and no logic.
        /// </summary>
        public TodayPatient()
        {
            InitializeComponent();
        }
    }
}
