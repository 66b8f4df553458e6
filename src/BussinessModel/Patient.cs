/*
 * Patient entity holding identity, contact details, birth date, age fields, a red-code flag with
 * its message, and the patient's appointments. Most editable values sit behind private backing
 * members excluded from storage, and their setters raise PropertyChanged for bound views.
 * Assigning RedCodeMessage also drives RedCode, so the two stay consistent when a message is set
 * or cleared. Date is computed and never stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Doctor.BussinessModel
{
    public class Patient : INotifyPropertyChanged
    {
        [Key]
        public int PatientId { get; set; }

        [NotMapped]
        string _Image { get; set; }
        public string Image
        {
            get { return _Image; }
            set
            {
                _Image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// Date is computed on every read from today's date in the current culture's short format.
        /// It does not depend on any patient data.
        /// </summary>
        [NotMapped]
        public string Date {
            get { return DateTime.Today.ToShortDateString(); }
        }
        public string Name { get; set; }

        [NotMapped]
        int _Gender { get; set; }
        public int Gender
        {
            get { return _Gender; }
            set
            {
                _Gender = value;
                OnPropertyChanged("Gender");
            }
        }

        public string Recedency { get; set; }

        public string Phone { get; set; }

        [NotMapped]
        DateTime _BirthDate { get; set; }
        /// <summary>
        /// Stored as a date-only column. The setter raises BirthDate but does not update Age or
        /// AgeIndicator.
        /// </summary>
        [Column(TypeName = "date")]
        public DateTime BirthDate
        {
            get { return _BirthDate; }
            set
            {
                _BirthDate = value;
                OnPropertyChanged("BirthDate");
            }
        }

       

        [NotMapped]
        double _Age;

        public double Age
        {
            get { return _Age; }
            set
            {
                _Age = value;
                OnPropertyChanged("Age");
            }
        }

        [NotMapped]
        int _AgeInd;

        public int AgeIndicator
        {
            get { return _AgeInd; }
            set
            {
                _AgeInd = value;
                OnPropertyChanged("AgeIndicator");
            }
        }

        /// <summary>
        /// ageInd is separate from AgeIndicator. It is not stored and raises no change
        /// notification.
        /// </summary>
        [NotMapped]
        public int ageInd { get; set; }

        public string consanguinity { get; set; }


        /// <summary>
        /// RedCode starts at 0, which the RedCodeMessage setter treats as "no flag".
        /// </summary>
        [NotMapped]
        private int _RedCode { get; set; } = 0;
        public int RedCode
        {
            get { return _RedCode; }
            set
            {
                _RedCode = value;
                OnPropertyChanged("RedCode");
            }
        }

        [NotMapped]
        string __RedCodeMessage { get; set; }
        public string RedCodeMessage
        {
            get { return __RedCodeMessage; }
            set
            {
                __RedCodeMessage = value;
                OnPropertyChanged("RedCodeMessage");
                // The message's own notification fires before RedCode is adjusted. Example:
                // setting "allergy" while RedCode is 0 sets it to 1, and setting "" while RedCode
                // is 2 resets it to 0. A non-empty message keeps an existing positive code, and
                // null changes nothing.
                if (__RedCodeMessage != null)
                {
                    if (__RedCodeMessage.Length > 0 && RedCode == 0)
                        RedCode = 1;
                    else if (__RedCodeMessage == "" && RedCode > 0)
                        RedCode = 0;
                }
            }
        }

        void setBirthDate()
        {
            DateTime next_birthday = DateTime.Today;
        }

        #region NavProperties
        /// <summary>
        /// Starts empty rather than null, so appointments can be added to a new Patient directly.
        /// </summary>
        public  List<Appointment> Appointments { get; set; } = new List<Appointment>();
        #endregion

        #region OnPropertyChanged
        /// <summary>
        /// Subscriber exceptions are swallowed so a failing handler cannot break the property
        /// setter.
        /// </summary>
        void OnPropertyChanged(string propertyName)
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
