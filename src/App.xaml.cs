/*
 * Keeps application-wide state in static members: one shared EF Core context and in-memory
 * ObservableCollection copies of each table. Load_Patients fills every list from the context. The
 * other Load_ methods either rebuild Current_Patients from those lists (today's appointments, a
 * chosen next-appointment date, or all patients) or refresh one list. DB and __Main_Window are
 * null until the MainWindow constructor assigns them, so these methods can only run after it. Most
 * loads swap in new collection instances, while Load_Treatments(int) and Reset_Treatments change
 * the existing Treatments list in place.
 */
using System.Windows;
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Doctor
{
    public class Globals
    {
        /// <summary>
        /// Single context shared by every screen and saved by MainWindow; it is null until the
        /// MainWindow constructor creates it.
        /// </summary>
        public static Context DB;

        /// <summary>
        /// The patients the current screen works on, replaced by the Load_ methods below. These are
        /// plain static properties with no change notification, so a binding to an earlier instance
        /// keeps showing the old collection after a reload.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient> Current_Patients { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient> All_patients { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient> Today_patients { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment> Appointments { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Treatment> Treatments { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Treatment>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Investigation> Investigations { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Investigation>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment_Treatment> Appointment_Treatments { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment_Treatment>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment_Investigation> Appointment_Investigations { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment_Investigation>();
        public static System.Collections.ObjectModel.ObservableCollection<BussinessModel.Images> Images { get; set; } = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Images>();
        /// <summary>
        /// Set by the MainWindow constructor; Load_NextMetting_patients uses it to open the patient
        /// screen.
        /// </summary>
        public static MainWindow __Main_Window;
        /// <summary>
        /// Loads every table into memory; queries on today's and next-visit patients and the
        /// statistics join these lists, so each screen change reloads them after saving.
        /// </summary>
        public static void Load_Patients()
        {
            All_patients = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>(DB.Patients);
            Appointments = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment>(DB.Appointments);
            Treatments = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Treatment>(DB.Treatments);
            Investigations = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Investigation>(DB.Investigations);

           
            Appointment_Treatments = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment_Treatment>(DB.ATreatments);
            Appointment_Investigations = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Appointment_Investigation>(DB.AInvestigations);
            
              Images         = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Images>(DB.Images);
            // Brings EchoScan rows into the context without keeping a list, so EF Core can link
            // them through navigation properties to the other tracked entities.
            DB.Set<BussinessModel.EchoScan>().Load();
            // A second query on Patients, held in a collection separate from All_patients, so
            // adding or removing items in one does not change the other.
            Current_Patients = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>(DB.Patients);
        }
        public static void Load_Today_Patients()
        {
            try
            {
                // The join runs in memory over the lists, not in the database, and yields one
                // entry per matching appointment, so a patient with two appointments today appears
                // twice. DateTime.Today has no time part, so only appointment dates stored at
                // midnight match. The query is deferred and runs inside the collection
                // constructor, still within the try.
                System.Collections.Generic.IEnumerable<BussinessModel.Patient> __Patients = from P in All_patients
                                                                                            join
                                                                                             A in Appointments
                                                                                            on P.PatientId equals A.PatientId
                                                                                            select new { P, A } into b
                                                                                            where b.A.AppointmentDate == DateTime.Today
                                                                                            select b.P;
                Current_Patients = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>(__Patients);
            }
            catch(Exception E)
            {
                MessageBox.Show(E.Message);
            }
        }
        /// <summary>
        /// Finds patients whose NextAppointment equals the date, opens the first of them, and only
        /// then sets Current_Patients. add_Screen clears the working area, which also removes the
        /// Calender popup that calls this method.
        /// </summary>
        public static void Load_NextMetting_patients(DateTime NextAppointment)
        {
            try
            {
                System.Collections.Generic.IEnumerable<BussinessModel.Patient> __Patients = from P in All_patients
                                                                                            join
                                                                                             A in Appointments
                                                                                            on P.PatientId equals A.PatientId
                                                                                            select new { P, A } into b
                                                                                            where b.A.NextAppointment == NextAppointment
                                                                                            select b.P;
                // First() throws on an empty list, which the catch turns into the "no recorded
                // appointment" message before Current_Patients is replaced.
                __Main_Window.add_Screen(new Interface.InputPatient(__Patients.First()));
                Current_Patients = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>(__Patients);
            }
            catch
            {
                // The catch takes any exception, including one from the InputPatient constructor.
                // Each one shows this message and leaves Current_Patients unchanged.
                MessageBox.Show("Sorry! There is no recorded appointment on "+NextAppointment.ToShortDateString()+", Please change the Date", "Caution", MessageBoxButton.OK,MessageBoxImage.Exclamation);
            }
        }
        public static void Load_Existing_Patients()
        {
            // Copies All_patients into a new collection, so removing items from Current_Patients
            // leaves All_patients intact.
            Current_Patients = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Patient>(All_patients);
        }
        public static void Load_Treatments()
        {
            Treatments = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Treatment>(DB.Treatments);
        }
        public static void Load_Treatments(int ID)
        {
            // Single throws if no treatment, or more than one, has this ID. The found entity is
            // appended even when Treatments already holds it.
            Treatments.Add(DB.Treatments.Single(x => x.TreatmentID == ID));
        }
        public static void Reset_Treatments()
        {
            // Clears the flag on the in-memory treatments only; nothing is saved here.
            foreach(BussinessModel.Treatment T in Treatments)
            {
                T.Selected = false;
            }
        }
        public static void Load_Investigations()
        {
            Investigations = new System.Collections.ObjectModel.ObservableCollection<BussinessModel.Investigation>(DB.Investigations);
        }
        /// <summary>
        /// Static initializers run in textual order, and FileName reads Path, so Path must stay
        /// above FileName.
        /// </summary>
        public static string Path = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// BaseDirectory normally ends with a directory separator, so the appended name points to a
        /// file in the application folder.
        /// </summary>
        public static string FileName = System.IO.Path.GetFullPath(Path) + "TTemplate.xml";
    }
    public partial class App : System.Windows.Application
    {
    }
}
