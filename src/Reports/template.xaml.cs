using System.Windows;
using System.Windows.Controls;

namespace Doctor.Reports
{
    /// <summary>
    /// Interaction logic for Template.xaml
    /// </summary>
    public partial class Template : UserControl
    {
        /// <summary>
        /// Layout-only sheet with no data set in code.
        /// </summary>
        public Template()
        {
            InitializeComponent();
        }
    }
}
