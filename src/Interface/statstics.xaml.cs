/*
 * Builds a statistics panel for the inclusive date range set in the two pickers. It shows the
 * number of appointments, the number of distinct patients with appointments, and a per-treatment
 * count table. The constructor sets both pickers to today and computes the figures once, and the
 * Load handler computes them again for a new range. PNumber and ANumber raise PropertyChanged, and
 * the control is its own DataContext, so bound labels refresh when LoadData assigns them.
 */
using Doctor.BussinessModel;
using LiveCharts;
using LiveCharts.Wpf;
using MaterialDesignThemes.Wpf;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Doctor.Interface
{
    /// <summary>
    /// Interaction logic for statstics.xaml
    /// </summary>
    public partial class statstics : UserControl, INotifyPropertyChanged
    {

        private int _PNumber { get; set; }
        public int PNumber { get { return _PNumber; } set { _PNumber = value; OnPropertyChanged("PNumber"); } }

        private int _ANumber { get; set; }
        public int ANumber { get { return _ANumber; } set { _ANumber = value; OnPropertyChanged("ANumber"); } }

        public SeriesCollection SeriesCollection { get; set; }
        public string[] Labels { get; set; }
        public Func<double, string> Formatter { get; set; }

        public List<string> Lbs { get; set; } = new List<string>();
        public statstics()
        {
            InitializeComponent();

            StartDatePicker.SelectedDate = DateTime.Today;
            EndDatePicker.SelectedDate = DateTime.Today;
            LoadData();

            SeriesCollection = new SeriesCollection()
            {
                new ColumnSeries()
                {
                    Title = "Treatments",
                    Values = new ChartValues<int>()
                }
            };
        }

        /// <summary>
        /// Missing picker dates make .Value throw, and the catch shows the message. Both bounds are
        /// inclusive, so with Start = End = today only appointments whose date equals today are
        /// counted.
        /// </summary>
        private void LoadData()
        {
            try
            {
                DateTime Start = StartDatePicker.SelectedDate.Value;
                DateTime End = EndDatePicker.SelectedDate.Value;


                var appointmentsInRange = Globals.Appointments.Where(x => x.AppointmentDate >= Start && x.AppointmentDate <= End);
                ANumber = appointmentsInRange.Count();

                // The join yields one row per matching appointment, so a patient with 3
                // appointments in range appears 3 times until Distinct collapses them for PNumber.
                var patientsInRange = Globals.All_patients.Join(Globals.Appointments,
                    P => P.PatientId,
                    A => A.PatientId,
                    (P, A) => new { P, A })
                    .Where(b => b.A.AppointmentDate >= Start && b.A.AppointmentDate <= End)
                    .Select(b => b.P);

                var treatmentsInRange = Globals.Appointments.Join(Globals.Appointment_Treatments,
                    A => A.AppointmentID,
                    T => T.AppointmentID,
                    (A, T) => new { A, T })
                    .Where(b => b.A.AppointmentDate >= Start && b.A.AppointmentDate <= End)
                    .Select(b => b.T);


                // Groups the treatment links of in-range appointments by TreatmentID. Two links to
                // the same treatment give one row with Count 2.
                var treatmentCounts = treatmentsInRange
                    .GroupBy(l => l.TreatmentID).Select(group => new TreatmentResult
                    {
                        Count = group.Count(),
                        TID = group.First().TreatmentID
                    }).ToList();

                foreach (var T in treatmentCounts)
                {
                    // Looks up the display name. First() throws if no treatment has that ID, which
                    // ends the load in the catch block.
                    T.TName = Globals.Treatments.Where(x => x.TreatmentID == T.TID).First().TreatmentName;
                }

                PNumber = patientsInRange.Distinct().Count();
                TreatmentTable.ItemsSource = treatmentCounts;
                // Points bindings at this control so PNumber and ANumber resolve.
                this.DataContext = this;
            }
            catch(Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        public void Load(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        #region Event 
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Any exception thrown by a handler is swallowed, so a failing subscriber cannot interrupt
        /// a property set.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch { }
        }
        #endregion
    }
}
