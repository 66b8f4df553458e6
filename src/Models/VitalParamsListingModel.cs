/*
 * Groups a customer's custom and standard vital parameters with the context of a group
 * consultation: board and group flags, the main doctor's id and name, and a participant select
 * list with the chosen participant id. The constructor starts all three lists empty.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace Doctor.Models
{
    public partial class VitalParamsListingModel
    {
        public VitalParamsListingModel()
        {
            CustomerCustomParams = new List<VitalParametersCustomCustomerMapModel>();
            CustomerStandardParams = new List<VitalParametersStandardCustomerMapModel>();
            ConsultationParticipants = new List<SelectListItem>();
        }

        public List<VitalParametersCustomCustomerMapModel> CustomerCustomParams { get; set; }
        public List<VitalParametersStandardCustomerMapModel> CustomerStandardParams { get; set; }
        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public int ConsultationMainDoctorId { get; set; }
        /// <summary>
        /// Defaults to true, so editing is allowed unless the code filling the model sets it to
        /// false.
        /// </summary>
        public bool CanBeEdittedInConsultation { get; set; } = true;
        public string ConsultationMainDoctorFullName { get; set; }
        public List<SelectListItem> ConsultationParticipants { get; set; }
        public int ConsultationParticipantId { get; set; }

    }


}
