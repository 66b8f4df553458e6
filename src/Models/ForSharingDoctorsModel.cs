/*
 * Backs a doctor-picking dropdown with its items and the selected doctor id.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Doctor.Models
{
    public class ForSharingDoctorsModel
    {
        public ForSharingDoctorsModel()
        {
            // Never null after construction, so callers can add items at once.
            SharingDoctorsList = new List<SelectListItem>();
        }
        public List<SelectListItem> SharingDoctorsList { get; set; }
        public int SelectedDoctorId { get; set; }
    }
}
