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
        /// Placeholder panel with an empty grid and no logic.
        /// </summary>
        public Statstics()
        {
            InitializeComponent();
        }
    }
}
