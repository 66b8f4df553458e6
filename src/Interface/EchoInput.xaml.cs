using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Doctor.BussinessModel;
namespace Doctor.Interface
{
	/// <summary>
	/// Interaction logic for EchoInput.xaml
	/// </summary>
	public partial class EchoInput : UserControl
	{
		public Patient Patient { get; set; }

		public Int32 AppointmentIndex { get; set; }
		public EchoInput(Patient patient,int AppointmentIndex)
		{
			this.Patient = patient;
			this.AppointmentIndex = AppointmentIndex;
			this.InitializeComponent();
			// A visit's report is created on first open with normal defaults, so EchoScan[0] below
			// always exists; a report read back from the database has no echo date (it is not
			// stored), so it takes the visit's date again.
			if (this.Patient.Appointments[this.AppointmentIndex].EchoScan.Count <= 0)
				this.Add_Echo_Scan_Object();
			else if (this.Patient.Appointments[this.AppointmentIndex].EchoScan[0].EchoDate == default(DateTime))
				this.Patient.Appointments[this.AppointmentIndex].EchoScan[0].EchoDate = this.Patient.Appointments[this.AppointmentIndex].AppointmentDate;
			this.EchoScanPage.DataContext = this.Patient;
			// Only the first scan of the appointment is edited here; any further scans are kept
			// but never shown.
			this.EchoDetail.DataContext = this.Patient.Appointments[this.AppointmentIndex].EchoScan[0];
		}

		/// <summary>
		/// Builds a report with every finding set to normal, so staff only change what differs.
		/// </summary>
		public void Add_Echo_Scan_Object()
		{
			BussinessModel.EchoScan E = new BussinessModel.EchoScan();
			// The birth and echo dates are copied once when the report is made, so later edits to
			// the patient or visit do not change them.
			E.BirthDate = this.Patient.BirthDate;
			E.EchoDate = this.Patient.Appointments[this.AppointmentIndex].AppointmentDate;
			E.IAS = "intact";
			E.IVS = "intact";
			E.AVC = "Normal";
			E.VAC = "Normal";
			E.PSVR = "Normal";
			E.LAV = "Normal";
			E.AV = "Normal";
			E.AOA = "Normal";
			E.VSC = "Normal";
			E.EFFS = "Normal";
			E.Conclusion = "Normal Echo Study..";
			this.Patient.Appointments[this.AppointmentIndex].EchoScan.Add(E);
		}
		public void Close(object sender, RoutedEventArgs e)
		{
			// Nothing is saved here; edits stay in the tracked entity until the shared context is
			// saved elsewhere.
			Globals.__Main_Window.remove_popup_screen(this);
		}
	}
}
