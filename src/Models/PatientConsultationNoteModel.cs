/*
 * One consultation note: an optional author nutritionist id and name, title and body, create,
 * update and delete times as text, a Deleted flag, and flags for specialist authorship and
 * specialist-board consultations.
 */
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public partial class PatientConsultationNoteModel : BaseNopEntityModel
    {
        public int ConsultationId { get; set; }
        public int? NutritionistId { get; set; }
        public string NutritionistName { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string CreatedOnUtc { get; set; }
        public string UpdatedOnUtc { get; set; }
        public string DeletedOnUtc { get; set; }
        public bool Deleted { get; set; }
        public bool IsSpecialistNote { get; set; }
        public bool ConsultationIsSpecialistBoard { get; set; }
    }
}
