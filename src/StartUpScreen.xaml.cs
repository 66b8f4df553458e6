/*
 * A splash window that MainWindow shows while the database is opened and loaded; it has no code
 * behavior of its own.
 */
using System.Windows;

namespace Doctor
{
    /// <summary>
    /// Interaction logic for StartUpScreen.xaml
    /// </summary>
    public partial class StartUpScreen : Window
    {
        public StartUpScreen()
        {
            InitializeComponent();
        }

        private void Viewbox_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {

        }
    }
}
