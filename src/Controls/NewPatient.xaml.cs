namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for NewPatient.xaml
    /// </summary>
    public partial class NewPatient : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Navigation tile; MainWindow opens an empty input form when "NewPatient" is clicked.
        /// </summary>
        public NewPatient()
        {
            InitializeComponent();
        }
    }
}
