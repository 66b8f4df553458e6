/*
 * Feeds several dropdowns for picking a consultation, nutritionist or participant around medical
 * documents; each option list starts empty, and the constructor records whether the view is shown
 * inside a consultation room.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Doctor.Models
{
    public class MedicalDocumentConsultationsDropDownModel
    {
        public MedicalDocumentConsultationsDropDownModel(bool insideConsultationRoom)
        {
            LastConsultations = new List<SelectListItem>();
            SendFileConsultations = new List<SelectListItem>();
            OnlineNutritionists = new List<SelectListItem>();
            ConsultationParticipants = new List<SelectListItem>();
            // There is no parameterless constructor, so every caller must choose this flag, though
            // the public setter can still change it later.
            InsideConsultationRoom = insideConsultationRoom;
        }

        /// <summary>
        /// Selected ids are plain ints, so they stay zero until set.
        /// </summary>
        public int SelectedConsultationId { get; set; }
        public int SendFileConsultationId { get; set; }
        public List<SelectListItem> LastConsultations { get; set; }
        public List<SelectListItem> SendFileConsultations { get; set; }
        public List<SelectListItem> OnlineNutritionists { get; set; }

        public bool InsideConsultationRoom { get; set; }

        public int SelectedParticipantId { get; set; }
        public List<SelectListItem> ConsultationParticipants { get; set; }
    }
}
