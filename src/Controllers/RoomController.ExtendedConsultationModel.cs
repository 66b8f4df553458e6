/*
 * Fills a patient-facing consultation summary model from a consultation entity, drawing extra data
 * from the controller's customer, chat and doctor services. Every viewing flag is first set to
 * false and is switched on only when matching data exists, such as a recommendation, files, chat
 * messages or medical documents. Notes are copied in order of their last update. A null
 * consultation leaves the model untouched.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Web.Controllers;
using Doctor.Models;

namespace Doctor.Controllers
{
    public partial class RoomController : BasePublicController
    {
        #region Methods
        /// <summary>
        /// Prepare the patient consultation extended model
        /// </summary>
        [NonAction]
        protected virtual void PreparePatientConsultationExtendedModel(Nop.Core.Domain.Doctor.Consultation consultation,
            PatientConsultationModel consultationModel,
            OnlineNutritionist onlineNutritionist)
        {
            // With a null consultation nothing is assigned, so the model keeps whatever values it
            // already had.
            if (consultation != null)
            {
                consultationModel.ConsulationId = consultation.Id;
                consultationModel.Reference = "#" + consultation.Id;
                consultationModel.Date = CommonHelper.GetAppointmentDateAndHour(consultation);
                consultationModel.SpecialistName = consultation.OnlineNutritionist.FullName;
                consultationModel.SpecialistRank = "Nutritionist";
                consultationModel.ConsultationReason = consultation.ConsultationReason;
                var recommendation = consultation.Recommendations.FirstOrDefault();
                // Only the first recommendation is previewed; a body longer than 20 characters is
                // cut to its first 20 plus "...", so a 25-character body becomes 23 characters.
                consultationModel.Recommendations = recommendation != null ? (recommendation.Body.Length > 20 ? recommendation.Body.Substring(0, 20) + "..." : recommendation.Body) : "Not available";
                consultationModel.NextSession = "Neprogramat";
                // The flags are reset here, and the checks below only ever raise them, so the
                // follow-up image and replay stay false on this path.
                consultationModel.ShowFollowUpImage = false;
                consultationModel.CanReplayConsultation = false;
                consultationModel.CanViewChatHistory = false;
                consultationModel.CanViewConsultationFiles = false;
                consultationModel.CanViewConsultationRecommendations = false;
                // This flag comes straight from whether the document lookup for this consultation
                // returns anything.
                consultationModel.CanViewMedicalDocuments = _customerService.GetMedicalDocumentsByConsultationId(consultation.Id, false, true, null).Any();                
                if (recommendation != null)
                    consultationModel.CanViewConsultationRecommendations = true;
                if (consultation.ConsultationFiles.Count > 0)
                    consultationModel.CanViewConsultationFiles = true;
                // Chat history is offered only when a connection exists for the consultation and
                // that connection holds at least one message.
                var conn = _chatService.GetChatConnectionByConsultationId(consultation.Id);
                if (conn != null)
                {
                    var count = _chatService.GetChatMessageByConnId(conn.Id, null).Count;
                    if (count > 0)
                        consultationModel.CanViewChatHistory = true;
                }
                consultationModel.ConsultationNotes = new List<PatientConsultationNoteModel>();
                consultationModel.ConsultationNotesCount = 0;
                // Notes are fetched with 0 as the nutritionist argument and listed oldest update
                // first.
                var consultationNotes = _doctorService.GetConsultationNotesByConsultationIdAndOnlineNutritionistId(consultation.Id, 0);
                foreach (var item in consultationNotes.OrderBy(x => x.UpdatedOnUtc))
                {
                    var note = new PatientConsultationNoteModel()
                    {
                        Id = item.Id,
                        ConsultationId = item.ConsultationId,
                        CreatedOnUtc = item.CreatedOnUtc.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                        UpdatedOnUtc = item.UpdatedOnUtc.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                        Title = item.Title,
                        Body = item.Body
                    };
                    // Notes without a nutritionist keep the default id, no name and
                    // IsSpecialistNote false; otherwise the flag is true only when the author is
                    // the onlineNutritionist passed in, which must then be non-null.
                    if (item.OnlineNutritionistId.HasValue)
                    {
                        note.NutritionistId = item.OnlineNutritionistId.Value;
                        note.NutritionistName = item.OnlineNutritionist.FullName;
                        note.IsSpecialistNote = note.NutritionistId == onlineNutritionist.Id;
                    }
                    consultationModel.ConsultationNotes.Add(note);
                }
                // The count stays 0 for an empty list and otherwise equals the number of notes
                // added.
                if (consultationModel.ConsultationNotes.Count > 0)
                    consultationModel.ConsultationNotesCount = consultationModel.ConsultationNotes.Count;
            }
        }
        #endregion
    }
}
