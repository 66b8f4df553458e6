/*
 * Catalogue entry for a treatment, linked to appointments through Appointment_Treatment rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Doctor.BussinessModel
{
    public class Treatment
    {
        public int TreatmentID { get; set; }
        public string TreatmentName { get; set; }
        /// <summary>
        /// Selected lives in memory only and is never saved.
        /// </summary>
        [NotMapped]
        public bool Selected { get; set; }

        #region navigationProperty
        public List<Appointment_Treatment> Appointment_Treatments { get; set; } = new List<Appointment_Treatment>();
        #endregion
    }
}
