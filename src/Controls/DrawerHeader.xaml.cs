using System.Windows;

namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for DrawerHeader.xaml
    /// </summary>
    public partial class DrawerHeader : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Header control with no logic of its own beyond loading its layout.
        /// </summary>
        public DrawerHeader()
        {
            InitializeComponent();
        }
    }
}
