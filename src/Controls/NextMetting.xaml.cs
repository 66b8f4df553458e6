namespace Doctor.Controls
{
    /// <summary>
    /// Interaction logic for NextMetting.xaml
    /// </summary>
    public partial class NextMetting : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Navigation tile; MainWindow opens the calendar popup for "NextAppointment".
        /// </summary>
        public NextMetting()
        {
            InitializeComponent();
        }
    }
}
