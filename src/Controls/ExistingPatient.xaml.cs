namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for ExistingPatient.xaml
    /// </summary>
    public partial class ExistingPatient : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Navigation tile; MainWindow switches screens on its name "ExistingPatient".
        /// </summary>
        public ExistingPatient()
        {
            InitializeComponent();
        }
    }
}
