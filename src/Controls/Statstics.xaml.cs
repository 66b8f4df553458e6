using System.Windows;
using System.Windows.Controls;

namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for Statstics.xaml
    /// </summary>
    public partial class Statstics : UserControl
    {
        /// <summary>
        /// Navigation tile; MainWindow opens the statistics screen when "Statstics" is clicked.
        /// </summary>
        public Statstics()
        {
            InitializeComponent();
        }
    }
}
