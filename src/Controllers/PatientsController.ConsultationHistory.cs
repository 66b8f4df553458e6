/*
 * Builds the view models behind a patient's consultation history and answers two AJAX posts. Three
 * history preparers fill the same header from a Consultation: start and end dates in user time,
 * the doctor's name and the id. Each then appends chat messages, recommendations with non-text
 * medical documents, or uploaded files to collections on the model the caller passes in. Two list
 * builders run PreparePacientSmallModel once per customer or per follow-up reminder. The two POST
 * actions check access first, then return JSON with either vital parameter entries for a date
 * range or the consultation history table rendered as HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.VitalParameters;
using Doctor.Models;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Services.VitalParameters;
using Nop.Web.Controllers;
using System.Collections;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Models = Doctor.Models;
using Nop.Core.Domain.Common;
using System.Web;

namespace Doctor.Controllers
{
    public partial class PatientsController : BasePublicController
    {
        /// <summary>
        /// Fills the model in place and returns nothing; a null consultation leaves the model
        /// untouched. MessageHistory must already be a usable list, since items are added to it
        /// directly.
        /// </summary>
        [NonAction]
        public virtual void PreparePacientConsultationChatHistoryModel(PatientConsultationChatHistoryModel model, Consultation consultation)
        {
            if (consultation != null)
            {
                // The chat connection is looked up separately, so a consultation with no chat
                // still gets its header fields and just an empty message list.
                var chatConnection = _chatService.GetChatConnectionByConsultationId(consultation.Id);

                //prepare model
                model.ConsultationDateEnd = consultation.EndTime.HasValue ? _dateTimeHelper.ConvertToUserTime(consultation.EndTime.Value, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "Unknown";
                // Stored dates are converted as Local-kind values and formatted with the invariant
                // culture, so the text is always day/month/year hours:minutes; a missing date
                // becomes "Unknown".
                model.ConsultationDateStart = consultation.StartDate.HasValue ? _dateTimeHelper.ConvertToUserTime(consultation.StartDate.Value, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "Unknown";
                // The consultation's OnlineNutritionist must be loaded; it is read without a null
                // check here and again for each message.
                model.ConsultationDoctorName = consultation.OnlineNutritionist.FullName;
                model.ConsultationId = consultation.Id;
                // Display string is "#" plus the id, so consultation 42 shows as "#42".
                model.ConsultationStr = "#" + consultation.Id.ToString();

                if (chatConnection != null)
                {
                    //prepare messages
                    List<ChatMessage> messageHistory = _chatService.GetChatMessageByConnId(chatConnection.Id, false).OrderBy(x => x.DateMessage).ToList();

                    // An empty history skips the loop; messages arrive already sorted oldest first
                    // from the OrderBy above.
                    if (messageHistory.Count > 0)
                    {
                        foreach (var item in messageHistory)
                        {
                            var messageItem = new PatientConsultationChatMessageModel();

                            messageItem.Id = item.Id;
                            messageItem.MessageContent = item.Message;
                            messageItem.MessageDate = _dateTimeHelper.ConvertToUserTime(item.DateMessage, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                            // Both flags need a sender: a message with no FromChatUserId is marked
                            // neither client nor doctor. The flags compare the sender's CustomerId
                            // with the consultation's patient and with the nutritionist's customer
                            // account.
                            messageItem.IsClientMessage = item.FromChatUserId.HasValue && item.FromChatUser.CustomerId == consultation.CustomerId;
                            messageItem.IsDoctorMessage = item.FromChatUserId.HasValue && item.FromChatUser.CustomerId == consultation.OnlineNutritionist.CustomerId;
                            // The null-conditional gives a null SenderName for messages without a
                            // sending chat user.
                            messageItem.SenderName = item.FromChatUser?.Customer.FullName;

                            model.MessageHistory.Add(messageItem);
                        }
                    }
                }
            }
            
        } //PreparePacientConsultationChatHistoryModel

        /// <summary>
        /// The optional customerId goes only to the medical document query below; recommendations
        /// are fetched by consultation alone.
        /// </summary>
        [NonAction]
        public virtual void PreparePacientConsultationRecommendationsHistoryModel(PatientConsultationRecommendationHistoryModel model, Consultation consultation, int? customerId = null)
        {
            if (consultation != null)
            {
                // The recommendation service takes an array of consultation ids, so the single id
                // is wrapped in a list and converted.
                var consIdList = new List<int>();


                //prepare model
                model.ConsultationDateEnd = consultation.EndTime.HasValue ? _dateTimeHelper.ConvertToUserTime(consultation.EndTime.Value, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "Unknown";
                model.ConsultationDateStart = consultation.StartDate.HasValue ? _dateTimeHelper.ConvertToUserTime(consultation.StartDate.Value, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "Unknown";
                model.ConsultationDoctorName = consultation.OnlineNutritionist.FullName;
                model.ConsultationId = consultation.Id;
                model.ConsultationStr = "#" + consultation.Id.ToString();

                consIdList.Add(consultation.Id);

                IList<ConsultationRecommendation> recommendations = _doctorService.GetConsultationRecommendationsByIds(consIdList.ToArray());

                if (recommendations.Count > 0)
                {
                    foreach (var item in recommendations)
                    {
                        var recommendationItem = new PatientConsultatationRecommendationModel();

                        // Each recommendation is mapped by the shared
                        // PreparePacientRecommendationModel, so its display rules live there.
                        this.PreparePacientRecommendationModel(recommendationItem, item);

                        model.Recommendations.Add(recommendationItem);
                    }   
                }

                // Keeps only documents whose type is not the Text type name, oldest first by
                // CreatedOnUtc; the two flags and customerId are passed to the service unchanged.
                var medicalDocuments = _customerService.GetMedicalDocumentsByConsultationId(consultation.Id, false, true, customerId).Where(x => x.MedicalDocumentType != MedicalDocumentTypeName.Text.ToString()).OrderBy(x => x.CreatedOnUtc).ToList();

                if (medicalDocuments.Count > 0)
                {
                    foreach(var item in medicalDocuments)
                    {
                        var medicalDoc = new PatientConsultationMedicalDocumentsModel();

                        this.PreparePatientMedicalDocumentsModel(medicalDoc, item);

                        model.MedicalDocuments.Add(medicalDoc);
                    }
                }
            }
        } //PreparePacientConsultationRecommendationsHistoryModel

        /// <summary>
        /// Besides the shared header, this reads model.UploadedBy, so the caller must set it before
        /// calling to choose which files are listed.
        /// </summary>
        [NonAction]
        public virtual void PreparePacientConsultationUploadedFilesHistoryModel(PatientConsultationUploadedFilesHistoryModel model, Consultation consultation)
        {
            if(consultation != null)
            {
                //prepare model
                model.ConsultationDateEnd = consultation.EndTime.HasValue ? _dateTimeHelper.ConvertToUserTime(consultation.EndTime.Value, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "Unknown";
                model.ConsultationDateStart = consultation.StartDate.HasValue ? _dateTimeHelper.ConvertToUserTime(consultation.StartDate.Value, DateTimeKind.Local).ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "Unknown";
                model.ConsultationDoctorName = consultation.OnlineNutritionist.FullName;
                model.ConsultationId = consultation.Id;
                model.ConsultationStr = "#" + consultation.Id.ToString();

                // The appointment time comes from CommonHelper and is formatted as returned,
                // without user-time conversion; no appointment yields "-".
                DateTime? appointmentTime = CommonHelper.GetAppointmentDateAndHour(consultation);
                model.ConsultationAppointmentDate = appointmentTime != null ? appointmentTime.Value.ToString("dd/MM/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : "-";

                // When UploadedBy is Doctor, the patient's CustomerId is passed to the file query.
                // When it is Customer, the nutritionist's CustomerId is passed. Any other value
                // passes null.
                int? customerId = null;

                if(model.UploadedBy == ConsultationFilesUploadedBy.Doctor)
                {
                    customerId = consultation.CustomerId;
                }
                else if(model.UploadedBy == ConsultationFilesUploadedBy.Customer)
                {
                    customerId = consultation.OnlineNutritionist.CustomerId;
                }

                var consultationFiles = _doctorService.GetConsultationFilesByConsultationId(consultation.Id, customerId);

                if (consultationFiles.Count > 0)
                {
                    foreach (var item in consultationFiles)
                    {
                        var fileItem = new PatientConsultationUploadedFileModel();
                        fileItem.CustomerId = item.CustomerId;
                        fileItem.ConsultationId = item.ConsultationId;
                        // Files with no linked Download get a null DownloadGuid.
                        fileItem.DownloadGuid = item.Download?.DownloadGuid;
                        fileItem.FileName = item.Title;
                        // File times are treated as UTC before conversion, unlike the consultation
                        // dates above, which are passed as Local.
                        fileItem.UploadedOn = _dateTimeHelper.ConvertToUserTime(item.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm",System.Globalization.CultureInfo.InvariantCulture);
                        fileItem.DeletedBy = item.DeletedBy;
                        // The deletion time stays a nullable DateTime instead of a formatted
                        // string, null when the file was not deleted.
                        fileItem.DeletedOnUTC = item.DeletedOnUTC.HasValue ? _dateTimeHelper.ConvertToUserTime(item.DeletedOnUTC.Value, DateTimeKind.Utc) : (DateTime?)null;
                        
                        // A file whose owner is the nutritionist's customer account is labelled
                        // with the nutritionist's name; otherwise the uploading customer's
                        // FullName is used.
                        if(item.CustomerId == consultation.OnlineNutritionist.CustomerId)
                        {
                            fileItem.UploadedBy = consultation.OnlineNutritionist.FullName;
                        }
                        else
                        {
                            fileItem.UploadedBy = item.Customer.FullName;
                        }

                        model.UploadedFiles.Add(fileItem);
                    }
                }
            }
        }

        /// <summary>
        /// Returns one PatientSmallModel per customer in input order; an empty list gives an empty
        /// result.
        /// </summary>
        [NonAction]
        public virtual IList<PatientSmallModel> PreparePatientsSmallModelList(IList<Customer> customers, OnlineNutritionist nutritionist)
        {
            var patients = new List<PatientSmallModel>();

            foreach(var item in customers)
            {
                var model = new PatientSmallModel();

                this.PreparePacientSmallModel(item, model, nutritionist);

                patients.Add(model);
            }

            return patients;
        }

        /// <summary>
        /// Each reminder is shown as its consultation's patient, flagged as having a follow-up.
        /// </summary>
        [NonAction]
        public virtual IList<PatientSmallModel> PrepareTodaysFollowUpsModelList(IList<FollowUpReminder> followUpReminders, OnlineNutritionist nutritionist)
        {
            var patients = new List<PatientSmallModel>();

            foreach (var item in followUpReminders)
            {
                var model = new PatientSmallModel();

                this.PreparePacientSmallModel(item.Consultation.Customer, model, nutritionist);

                model.PatientHasFollowUp = true;
                // The reminder's UTC date is formatted as yyyy-MM-dd without conversion to user
                // time.
                model.PatientFollowUpDate = item.ReminderDateUtc.ToString("yyyy-MM-dd");

                patients.Add(model);
            }

            return patients;
        }

        [HttpPost]
        public ActionResult GetPatientVitalParameterEntriesForDateInterval(DateTime? startDate, DateTime? endDate, int customerId, int vitalParamId, string paramType)
        {
            // Rejects the request unless the current customer is registered and CanViewPatient
            // allows access to this patient.
            if (!_workContext.CurrentCustomer.IsRegistered() || !CanViewPatient(customerId))
                return new HttpUnauthorizedResult();

            List<CustomerVitalParameterEntry> parameterEntriesList = null;
            List<CustomerVitalParameterEntryModel> parameterEntryModelList = null;

            // paramType is compared exactly and case-sensitively with "standard" and "custom". Any
            // other value leaves the model list null and falls through to the error JSON.
            if (paramType.Equals("standard"))
            {
                parameterEntriesList = _vitalParameterEntryService.GetCustomerEntriesForStandardParameterByDateInterval(customerId, vitalParamId, startDate, endDate);

                parameterEntryModelList = parameterEntriesList.Select(x => new CustomerVitalParameterEntryModel()
                {
                    CreatedAt = _dateTimeHelper.ConvertToUserTime(x.CreatedOnUtc, DateTimeKind.Utc),
                    Value = x.Value,
                    VitalParamName = x.VitalParameterStandard.Name
                }).ToList();
            }
            else if (paramType.Equals("custom"))
            {
                // Custom entries take their display name from the customer's custom parameter map
                // rather than a standard parameter.
                parameterEntriesList = _vitalParameterEntryService.GetCustomerEntriesForCustomParameterByDateInterval(customerId, vitalParamId, startDate, endDate);

                parameterEntryModelList = parameterEntriesList.Select(x => new CustomerVitalParameterEntryModel()
                {
                    CreatedAt = _dateTimeHelper.ConvertToUserTime(x.CreatedOnUtc, DateTimeKind.Utc),
                    Value = x.Value,
                    VitalParamName = x.VitalParametersCustomCustomerMap.Name
                }).ToList();
            }

            // An empty but recognised result still counts as success, because only a null list
            // means the type was not matched.
            if (parameterEntryModelList != null)
            {
                return Json(new
                {
                    status = true,
                    result = parameterEntryModelList
                });
            }
            return Json(new
            {
                status = false,
                result = "Error occured. Please try again!"
            });
        }

        [HttpPost]
        public ActionResult FilterPatientConsultations(bool getOwnCons, bool getOtherCons, int customerId, int doctorId)
        {
            // Unlike the vital parameters action, this only checks CanViewPatient.
            if (!CanViewPatient(customerId))
                return new HttpUnauthorizedResult();

            List<PatientConsultationModel> consultationsModel = new List<PatientConsultationModel>();
            ViewBag.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;
            PatientHistoryModel history = new PatientHistoryModel();
            // Only finished or cancelled consultations are listed.
            var allCons = _doctorService.GetConsultationsByCustomerId(customerId, new List<ConsultationStatus>() { ConsultationStatus.Done, ConsultationStatus.Cancelled });

            if(allCons.Count > 0)
            {
                // Filtering applies only when exactly one flag is set. With both flags true or
                // both false, every fetched consultation is kept.
                if(getOwnCons && !getOtherCons)
                {
                    // A consultation is the doctor's own if they are its main nutritionist or any
                    // of its participants.
                    allCons = allCons.Where(x => x.OnlineNutritionistId == doctorId || x.ConsultationParticipants.Any(y => y.OnlineNutritionistId == doctorId)).ToList();
                }

                else if(getOtherCons && !getOwnCons)
                {
                    // The exact complement of the own-consultations filter.
                    allCons = allCons.Where(x => x.OnlineNutritionistId != doctorId && !x.ConsultationParticipants.Any(y => y.OnlineNutritionistId == doctorId)).ToList();
                }


                // The doctor record is used below without a null check, both for each consultation
                // model and for the column flags.
                var consDoctor = _onlineNutritionistService.GetOnlineNutritionistById(doctorId);

                foreach (var item in allCons)
                {
                    var consItem = new PatientConsultationModel();

                    PreparePatientConsultationModel(item, consItem, consDoctor, customerId);

                    consultationsModel.Add(consItem);
                }

                history.Consultations = consultationsModel;

                string faceToFaceConsultationType = ConsultationType.FaceToFace.ToString();

                OnlineNutritionistSessionType faceToFaceConsultationTypeFromDb = _onlineNutritionistService.GetOnlineNutritionistSessionTypeByName(faceToFaceConsultationType);

                // The chat column shows when the doctor offers any session type other than
                // face-to-face. If no face-to-face type exists, the null id makes every mapping
                // count.
                bool displayChatMessagesColumn = consDoctor.OnlineNutritionistSessionMappings.Any(x => x.OnlineNutritionistSessionTypeId != faceToFaceConsultationTypeFromDb?.Id);

                if (!displayChatMessagesColumn)
                {
                    // Fallback: the chat column also shows if any listed consultation, after
                    // filtering, is not face-to-face.
                    displayChatMessagesColumn = allCons.Any(x => x.ConsultationType != faceToFaceConsultationTypeFromDb?.Id);
                }

                history.DisplayChatMessagesColumn = displayChatMessagesColumn;

                // The location column needs both a face-to-face session mapping, matched by type
                // name, and at least one location mapping.
                history.DisplayLocationColumn = consDoctor.OnlineNutritionistSessionMappings.Any(x => x.OnlineNutritionistSessionType.Name == ConsultationType.FaceToFace.ToString()) && consDoctor.OnlineNutritionistLocationMapping.Any();
            }

            // With no consultations the empty history model is still rendered, so the client
            // always receives table HTML.
            var tableViewString = this.RenderPartialViewToString("_ConsultationHistoryTable", history);

            // status is always true here; access failures return an unauthorized result instead of
            // JSON.
            return Json(new
            {
                renderedHtml = tableViewString,
                status = true
            });

        }
    }
}
