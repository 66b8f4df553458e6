/*
 * Entity for one patient visit: vital signs, history and prescription text, the next appointment
 * date, and collections of treatments, investigations, images and echo scans. Data-annotation
 * attributes mark the key, store the two date properties as date-only columns and exclude the
 * backing members and BMI from storage. Setting Height or Weight recomputes BMI. BMI and Vacinate
 * raise PropertyChanged so bound views refresh, while the other properties change without
 * notification.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Doctor.BussinessModel
{
    public class Appointment : INotifyPropertyChanged
    {
        public int PatientId { get; set; }
        
        [Key]
        public int AppointmentID { get; set; }

        [Column(TypeName = "date")]
        public DateTime AppointmentDate { get; set; }
        public double Temp { get; set; }
        public double RBS { get; set; }
        public double HR { get; set; }
        public double RR { get; set; }
        public double age { get; set; }
        public string ageInd { get; set; }
        public double Hc { get; set; }
        
       
        
        [NotMapped]
        double PHeight;

        /// <summary>
        /// Height is in centimetres. Its backing field is excluded from storage, and each
        /// assignment recomputes BMI.
        /// </summary>
        public double Height
        {
            get { return PHeight; }
            set {
                PHeight = value;
                try
                {
                    // Example: weight 70 with height 175 gives 70 / 1.75² ≈ 22.86. A height of 0
                    // or less yields 0 instead of dividing by zero. Both setters run this, so BMI
                    // is correct whichever of Height and Weight is assigned last.
                    BMI = Height > 0 ? Weight / Math.Pow(Height / 100,2) : 0;
                }
                catch { BMI = 0; }
            }
        }

       
        [NotMapped]
        double PWeight { get; set; }

        /// <summary>
        /// Mirrors Height: assigning Weight first leaves BMI at 0 until a positive Height is set.
        /// </summary>
        public double Weight
        {
            get { return PWeight; }
            set {
                PWeight = value;
                try
                {
                    BMI = Height > 0 ? Weight / Math.Pow(Height / 100, 2) : 0;
                }
                catch { BMI = 0; }
            }
        }

        public string CheifComplain { get; set; }

        public string PastMedicalHX { get; set; }

        public string PastSurgicalHx { get; set; }


        [NotMapped]
        int _Vacinate { get; set; }
        public int Vacinate
        {
            get { return _Vacinate; }
            set
            {
                _Vacinate = value;
                OnPropertyChanged("Vacinate");
            }
        }

        public int Immunization { get; set; }
    
        public string DrugAllergy { get; set; }

        public string FeedingHX { get; set; }

        public int NSibiling { get; set; }

        
        [NotMapped]
        double PBMI { get; set; }
        /// <summary>
        /// BMI is never stored. It holds only the value pushed in by the Height and Weight setters,
        /// and it notifies listeners so a displayed BMI follows either input.
        /// </summary>
        [NotMapped]
        public double BMI
        {
            get { return PBMI; }
            set
            {
                PBMI = value;
                OnPropertyChanged("BMI");
            }
        }
        [Column(TypeName = "date")]
        public DateTime? NextAppointment { get; set; }
        public string Note { get; set; }
        public string Prescribe { get; set; }

        #region NavigationProberties
        /// <summary>
        /// The collections start empty rather than null, so children can be added to a new
        /// Appointment straight away.
        /// </summary>
        public ObservableCollection<Appointment_Treatment> Treatments { get; set; } = new ObservableCollection<Appointment_Treatment>();
        public ObservableCollection<Appointment_Investigation> Investigations { get; set; } = new ObservableCollection<Appointment_Investigation>();
        public Patient Patient { get; set; }
        public ObservableCollection<Images> Images { get; set; } = new ObservableCollection<Images>();
        public ObservableCollection<EchoScan> EchoScan { get; set; } = new ObservableCollection<EchoScan>();
        #endregion

        #region propertyChanged
        /// <summary>
        /// Any exception thrown by a subscriber is swallowed, so a failing handler never aborts the
        /// setter that raised the event.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            try
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            catch { }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
