/*
 * Carries a list of consultation notes to a view, with a flag for whether they may be edited.
 */
using CalteVel.Doctor.Model;
using System.Collections.Generic;
using System.Web;

namespace Doctor.Models
{
    public class ConsultationNotesListModel
    {
        public IList<ConsultationNoteModel> Notes { get; set; }
        public bool CanEditNotes { get; set; }
    }
}
