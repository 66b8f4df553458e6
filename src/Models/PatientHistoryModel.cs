/*
 * Carries a patient's consultation history to a view, with flags that show or hide columns and the
 * table, counts split between own and other consultations, and a participant filter dropdown.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace Doctor.Models
{
    public class PatientHistoryModel
    {
        /// <summary>
        /// Both lists start empty rather than null; counts and flags keep their default zero and
        /// false until set.
        /// </summary>
        public PatientHistoryModel()
        {
            Consultations = new List<PatientConsultationModel>();
            ConsHistoryParticipants = new List<SelectListItem>();
        }

        public bool DisplayChatMessagesColumn { get; set; }
        public bool DisplayLocationColumn { get; set; }
        public bool DisplayConsHistoryTable { get; set; }

        public int OwnConsultationsCount { get; set; }
        public int OtherConsultationsCount { get; set; }
        public int CustomerId { get; set; }

        public int ConsHistoryParticipantId { get; set; }
        public List<SelectListItem> ConsHistoryParticipants { get; set; }


        public IList<PatientConsultationModel> Consultations { get; set; }
    }
}
