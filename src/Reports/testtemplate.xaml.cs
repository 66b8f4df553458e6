using System.Windows;
using System.Windows.Controls;

namespace Doctor.Reports
{
    /// <summary>
    /// Interaction logic for TestTemplate.xaml
    /// </summary>
    public partial class TestTemplate : UserControl
    {
        /// <summary>
        /// Layout-only sheet with no data set in code.
        /// </summary>
        public TestTemplate()
        {
            InitializeComponent();
        }
    }
}
