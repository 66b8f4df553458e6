/*
 * Catalogue entry for an investigation type, linked to appointments through
 * Appointment_Investigation rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Doctor.BussinessModel
{
    public class Investigation
    {
        public int InvestigationID { get; set; }
        public string InvestigationName { get; set; }
        /// <summary>
        /// Selected is kept in memory only, as a selection flag that is never saved.
        /// </summary>
        [NotMapped]
        public bool Selected { get; set; }
        public List<Appointment_Investigation> Appointment_Investigations { get; set; } = new List<Appointment_Investigation>();
    }
}
