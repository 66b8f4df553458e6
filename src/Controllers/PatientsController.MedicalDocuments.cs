/*
 * Lets a logged-in specialist (an online nutritionist record found for the current customer)
 * produce medical documents as PDFs and deliver them. SendMedicalDocument is the shared core: it
 * renders the PDF, stores it as a Download, and records a MedicalDocuments row linking specialist,
 * patient and consultation. The letter, recipe, conclusions and treatment actions check field
 * lengths, then call SendMedicalDocumentsForConsultation with a document type and treat any
 * non-blank string it returns as the error. SendInternalMedicalLetter instead runs
 * SendInternalMedicalLetterForPatient once per patient; that method calls SendMedicalDocument and
 * reads its JSON result back through dynamic. It then posts an inbox message with the PDF attached
 * and emails the receiving doctor. Every action answers with JSON carrying a success flag.
 */
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.MedicalAssistants;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Web.Controllers;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Mvc;

namespace Doctor.Controllers
{

    public partial class PatientsController : BasePublicController
    {
        #region Methods

       
        /// <summary>
        /// Fails before anything is stored when the current customer is not an online nutritionist.
        /// Otherwise the steps run in a fixed order: render the PDF, insert the Download, then
        /// insert the MedicalDocuments row, which needs download.Id.
        /// SendInternalMedicalLetterForPatient reads success, message and downloadId from the
        /// returned anonymous object by name at runtime, so renaming those properties breaks that
        /// caller without a compile error.
        /// </summary>
        public JsonResult SendMedicalDocument(MedicalDocumentTypeName docType, MedicalDocumentModel medicalDocumentModel)
        {
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocument.Details.Required")
                });
            }
            // The theme style setting is placed into the logo path; for a setting of "blue" the
            // file checked is ~/Themes/GrandNodeTheme/Content/templates/blue/logo.png, and
            // CommonHelper.Logo(false) is used when no file exists there.
            var themeStyle = _settingService.GetSettingByKey<string>("storeinformationsettings.InputForThemeStyle");
            var logoPath = Server.MapPath(string.Format("~/Themes/GrandNodeTheme/Content/templates/{0}/logo.png", themeStyle));
            if (!System.IO.File.Exists(logoPath))
            {
                logoPath = DependencyResolver.Current.GetService<Nop.Web.Helpers.CommonHelper>().Logo(false);
            }
            // Only the last URL segment of each picture is kept and mapped under
            // /Content/Images/Thumbs, so a URL ending in "/abc.png" becomes the server path of
            // /Content/Images/Thumbs/abc.png; a null or zero picture id yields an empty path for
            // the generator.
            var signature = onlineNutritionist.SignaturePictureId > 0 ? Server.MapPath("/Content/Images/Thumbs/" + _pictureService.GetPictureUrl(onlineNutritionist.SignaturePictureId.Value).Split('/').Last()) : "";
            var avatar = onlineNutritionist.PictureId > 0 ? Server.MapPath("/Content/Images/Thumbs/" + _pictureService.GetPictureUrl(onlineNutritionist.PictureId.Value).Split('/').Last()) : "";

            var exceptionMessage = string.Empty;

            // The generator reports failure only through exceptionMessage, and a non-blank value
            // is the only thing that stops the save below.
            var data = _docGenerateHelper.GenerateMedicalDocument(docType, logoPath, signature, avatar, medicalDocumentModel, ref exceptionMessage);

            if (!string.IsNullOrWhiteSpace(exceptionMessage))
            {
                return Json(new
                {
                    success = false,
                    message = exceptionMessage
                });
            }           

            // The file name is the localized type description with spaces removed, so a
            // description of "Medical Letter" gives "MedicalLetter" and a document title of
            // "MedicalLetter.pdf".
            string filename = _localizationService.GetResource(docType.GetDescription()).Replace(" ", "");
            string contenttype = "application/pdf";
            string extension = ".pdf";

            // The PDF bytes are stored inline (UseDownloadUrl false), and the new download gets a
            // fresh Guid.
            var download = new Download
            {
                DownloadGuid = Guid.NewGuid(),
                UseDownloadUrl = false,
                DownloadUrl = "",
                DownloadBinary = data,
                ContentType = contenttype,
                Filename = filename,
                Extension = extension,
                IsNew = true
            };
            _downloadService.InsertDownload(download);

            var customerMedicalDocument = new MedicalDocuments
            {
                DocumentTitle = filename + extension,
                DownloadId = download.Id,
                SpecialistId = onlineNutritionist.Id,
                CustomerId = medicalDocumentModel.PatientId,
                CreatedOnUtc = DateTime.UtcNow,
                ConsultationId = medicalDocumentModel.ConsultationId,
                MedicalDocumentType = docType.ToString(),
                ToSpecialistId = medicalDocumentModel.ToDoctorId
            };
            _customerService.InsertCustomerMedicalDocument(customerMedicalDocument);

            // The patient is emailed only for documents other than internal letters that are tied
            // to a non-zero consultation; internal letters are announced by
            // SendInternalMedicalLetterForPatient instead.
            if (docType != MedicalDocumentTypeName.SendInternalMedicalLetter
                 && customerMedicalDocument.ConsultationId != null
                 && customerMedicalDocument.ConsultationId != 0)
            {
                var consultation = _doctorService.GetConsultationById(customerMedicalDocument.ConsultationId.GetValueOrDefault());
                // Consultations marked Deleted get no email, though the document itself has
                // already been saved.
                if (consultation != null && consultation.ConsultationStatus != (int)ConsultationStatusEnum.Deleted)
                {
                    // The patient's own language for the current store wins, falling back to
                    // DefaultAdminLanguageId, and the document name in the email is resolved again
                    // in that language.
                    var languageId = customerMedicalDocument.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;
                    var documentName = _localizationService.GetResource(docType.GetDescription(), languageId);
                    _workflowMessageService.SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(consultation, documentName, languageId, customerMedicalDocument.Customer);
                }
            }
            

            // Both new ids are returned so callers can reach the stored PDF and record.
            return Json(new
            {
                success = true,
                message = "Succes",
                customerMedicalDocumentId = customerMedicalDocument.Id,
                downloadId= download.Id
            });
        }

        
       
        /// <summary>
        /// Answers success false when no consultation has the given id, else the consultation's
        /// group flag.
        /// </summary>
        [HttpPost]
        public ActionResult IsGroupConsultation(int selectedConsultationId)
        {
            var consultation = _doctorService.GetConsultationById(selectedConsultationId);

            if (consultation == null)
            {
                return Json(new
                {
                    success = false
                });
            }

            return Json(new
            {
                success = true,
                isGroupConsultation = consultation.IsGroupConsultation
            });
        }
         
        /// <summary>
        /// Diagnosis and LetterContent are both required; LetterContent is capped by a configurable
        /// setting and Diagnosis by a fixed 100 characters, and the document is produced as the
        /// ToSpecialist type.
        /// </summary>
        public ActionResult SendMedicalLetter(MedicalDocumentModel medicalDocumentModel)
        {
            if (string.IsNullOrWhiteSpace(medicalDocumentModel.Diagnosis) || string.IsNullOrWhiteSpace(medicalDocumentModel.LetterContent))
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("RequiredFields.Error")
                });
            }

            // With a limit of 2000, a 2000-character letter passes and a 2001-character letter is
            // rejected.
            var internalLetterContentMaxLength = _onlinePractitionerSettings.MedicalDocumentInputCharacterLimit;
            if (medicalDocumentModel.LetterContent.Length > internalLetterContentMaxLength)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocuments.InternalLetter.Observations.TooLong")
                });
            }

            if (medicalDocumentModel.Diagnosis.Length > 100)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocuments.Diagnosis.TooLong")
                });
            }

            var error = SendMedicalDocumentsForConsultation(medicalDocumentModel, MedicalDocumentTypeName.ToSpecialist);

            if (!string.IsNullOrWhiteSpace(error))
            {
                return Json(new
                {
                    success = false,
                    message = error
                });
            }

            return Json(new
            {
                success = true,
                message = "Success"
            });
        }
        /// <summary>
        /// Requires a non-zero receiving doctor and letter content of at most 1000 characters, a
        /// fixed cap unlike the setting-based one in SendMedicalLetter.
        /// </summary>
        public ActionResult SendInternalMedicalLetter(MedicalDocumentModel medicalDocumentModel)
        {
            if (medicalDocumentModel.ToDoctorId == null || medicalDocumentModel.ToDoctorId.Value == 0)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("SendInternalMedicalLetter.ToDoctorId.Required")
                });
            }

            if (string.IsNullOrWhiteSpace(medicalDocumentModel.LetterContent))
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("RequiredFields.Error")
                });
            }

            if (medicalDocumentModel.LetterContent.Length > 1000)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocuments.InternalLetter.Observations.TooLong")
                });
            }


            // A missing ConsultationId is looked up as 0, and when no consultation is found the
            // letter is handled as non-group.
            var consultation = _doctorService.GetConsultationById(medicalDocumentModel.ConsultationId.GetValueOrDefault());
            var isGroup = consultation != null && consultation.IsGroupConsultation;
            var error = "";

            // A non-group consultation, or a group one with a chosen patient, gets one letter: for
            // SelectedPatientId when non-zero, else PatientId. A group consultation with no chosen
            // patient gets one letter per patient.
            if((isGroup && medicalDocumentModel.SelectedPatientId != 0) || !isGroup)
            {
                var patientId = medicalDocumentModel.SelectedPatientId == 0 ? medicalDocumentModel.PatientId : medicalDocumentModel.SelectedPatientId;
                // PatientId is overwritten because SendMedicalDocument takes the patient from that
                // field.
                medicalDocumentModel.PatientId = patientId;

                error = SendInternalMedicalLetterForPatient(medicalDocumentModel);
            }
            else
            {
                // Participants come first and the consultation owner last; with participants 5 and
                // 7 and owner 3, letters go to 5, 7, then 3.
                var patientIds = consultation.ConsultationParticipants.Select(x => x.CustomerId).ToList();
                patientIds.Add(consultation.CustomerId);

                foreach (var patientId in patientIds)
                {
                    medicalDocumentModel.PatientId = patientId;

                    // The first failure stops the loop, but letters already sent to earlier
                    // patients stay stored and delivered.
                    error = SendInternalMedicalLetterForPatient(medicalDocumentModel);
                    if (!string.IsNullOrWhiteSpace(error))
                        break;
                }
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                return Json(new
                {
                    success = false,
                    message = error
                });
            }

            return Json(new
            {
                success = true,
                message = "Succes"
            });
        }

        
        /// <summary>
        /// Returns an empty string on success or the message from SendMedicalDocument on failure.
        /// Only after a successful PDF save does it write the inbox message, attach the file and
        /// email the receiving doctor.
        /// </summary>
        private string SendInternalMedicalLetterForPatient(MedicalDocumentModel medicalDocumentModel)
        {
            var response = SendMedicalDocument(MedicalDocumentTypeName.SendInternalMedicalLetter, medicalDocumentModel);
            // The anonymous result is read through dynamic, so its property names must match those
            // built in SendMedicalDocument.
            dynamic responseData = response.Data;

            if (responseData.success)
            {
                var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

                var toDoctor = _onlineNutritionistService.GetOnlineNutritionistById(medicalDocumentModel.ToDoctorId.Value);

                var patient = _customerService.GetCustomerById(medicalDocumentModel.PatientId);
                var patientFullName = patient?.FullName;

                var consultation = _doctorService.GetConsultationById(medicalDocumentModel.ConsultationId.GetValueOrDefault());
                // With a consultation, the text is "#id" plus the appointment date as dd/MM/yyyy
                // and the first interval's start as hh:mm; without one, a localized note for
                // documents made from the patient file is used instead.
                var consultationDetail = consultation != null ?
                    $"#{medicalDocumentModel.ConsultationId} {_localizationService.GetResource("MedicalDocuments.Consultation.OnDate")} {consultation.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)} {_localizationService.GetResource("MedicalDocuments.Consultation.OnTime")} {consultation.DoctorAppointment.AppointmentIntervals.FirstOrDefault().StartHour.ToString(@"hh\:mm")}"
                    : _localizationService.GetResource("doctorarea.consultation.room.medical.documents.generated.from.patient.file");

                // A missing resource falls back to an empty format string; the patient's full name
                // fills placeholder {0}.
                string subject = string.Format(_localizationService.GetResource("medicaldocument.internalletter.message.subject") ?? "", patientFullName);
                // Names and letter text are HTML-encoded before newlines become <br>, so the
                // inserted tags survive while user text cannot add markup; the consultation detail
                // goes in unencoded.
                string body = string.Format(
                                            _localizationService.GetResource("medicaldocument.internalletter.message.body") ?? "",
                                            System.Web.HttpUtility.HtmlEncode(onlineNutritionist.FullName),
                                            System.Web.HttpUtility.HtmlEncode(patientFullName),
                                            System.Web.HttpUtility.HtmlEncode(medicalDocumentModel.LetterContent).Replace("\n", "<br>"),
                                            consultationDetail);

                // The message starts a new thread (PreviousMessageId 0), and each category id is
                // null when its system name is not found.
                var messageInbox = new MessageInbox
                {
                    FromUserId = _workContext.CurrentCustomer.Id,
                    ToUserId = toDoctor.Customer.Id,
                    Subject = subject,
                    Body = body,
                    CreatedOnUtc = DateTime.UtcNow,
                    DeletedBySender = false,
                    DeletedByReceiver = false,
                    ReadByReceiver = false,
                    PreviousMessageId = 0,
                    MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.IsSenderContact.ToString())?.Id,
                    MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.ForMyInbox.ToString())?.Id,
                };

                //Adding pdf as attachment to message
                _messageInboxService.InsertMessage(messageInbox);

                // The stored download is fetched again by the id returned in the JSON so the
                // attachment points at the same PDF bytes.
                var download = _downloadService.GetDownloadById(responseData.downloadId);

                // The uploaded-file record belongs to the sending specialist, not the patient.
                var customerUploadedFile = new CustomerUploadedFile();
                customerUploadedFile.DownloadId = download.Id;
                customerUploadedFile.Title = download.Filename + download.Extension;
                customerUploadedFile.CustomerId = _workContext.CurrentCustomer.Id;
                customerUploadedFile.CreatedOnUtc = DateTime.UtcNow;

                _customerService.InsertCustomerFile(customerUploadedFile);

                // This link row needs both generated ids, so the message and file inserts must
                // come first.
                var customerUploadedFileXMessageInbox = new CustomerUploadedFileXMessageInbox
                {
                    CustomerUploadedFileId = customerUploadedFile.Id,
                    MessageInboxId = messageInbox.Id
                };
                _customerService.InsertCustomerUploadedFileXMessageInbox(customerUploadedFileXMessageInbox);

                var medicalAssistant = _medicalAssistantService.GetMedicalAssistantByOnlineNutritionistId(toDoctor.Id);

                // The email language follows the receiving doctor's attribute for the current
                // store, else DefaultAdminLanguageId.
                var languageId = toDoctor.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;

                _workflowMessageService.SendInternalMedicalLetterDoctorEmail(patient, onlineNutritionist, toDoctor, medicalAssistant, languageId);
            }

            return responseData.success ? "" : responseData.message;
        }

        /// <summary>
        /// Same checks as SendMedicalLetter, including the setting-based content limit and the
        /// 100-character diagnosis cap, but produces the SendMedicalRecipeToPatient type.
        /// </summary>
        public ActionResult SendMedicalRecipe(MedicalDocumentModel medicalDocumentModel)
        {
            if (string.IsNullOrWhiteSpace(medicalDocumentModel.Diagnosis) || string.IsNullOrWhiteSpace(medicalDocumentModel.LetterContent))
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("RequiredFields.Error")
                });
            }

            var internalLetterContentMaxLength = _onlinePractitionerSettings.MedicalDocumentInputCharacterLimit;
            if (medicalDocumentModel.LetterContent.Length > internalLetterContentMaxLength)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocuments.InternalLetter.Observations.TooLong")
                });
            }

            if (medicalDocumentModel.Diagnosis.Length > 100)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocuments.Diagnosis.TooLong")
                });
            }

            var error = SendMedicalDocumentsForConsultation(medicalDocumentModel, MedicalDocumentTypeName.SendMedicalRecipeToPatient);

            if (!string.IsNullOrWhiteSpace(error))
            {
                return Json(new
                {
                    success = false,
                    message = error
                });
            }

            return Json(new
            {
                success = true,
                message = "Success"
            });
        }

        /// <summary>
        /// Only LetterContent is required; every other field may be null, since a null ?.Length
        /// compared with a limit is false and passes.
        /// </summary>
        public ActionResult SendMedicalConclusions(MedicalDocumentModel medicalDocumentModel)
        {
            if (string.IsNullOrWhiteSpace(medicalDocumentModel.LetterContent))
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("RequiredFields.Error")
                });
            }

            // Each field has its own cap; for example, a 1101-character ClinicalExam is rejected
            // while a null one passes, and any single breach gives the same message.
            if (medicalDocumentModel.ReasonMedicalHistory?.Length > 1000
                || medicalDocumentModel.PersonalPathologicalHistory?.Length > 200
                || medicalDocumentModel.MedicalTreatment?.Length > 500
                || medicalDocumentModel.KnownAlergies?.Length > 100
                || medicalDocumentModel.ClinicalExam?.Length > 1100
                || medicalDocumentModel.ParaclinicalInvestigations?.Length > 1200
                || medicalDocumentModel.Diagnosis?.Length > 1000
                || medicalDocumentModel.LetterContent?.Length > 1500)
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("MedicalDocuments.MedicalConclusions.Observations.TooLong")
                });
            }

            var error = SendMedicalDocumentsForConsultation(medicalDocumentModel, MedicalDocumentTypeName.SendMedicalConclusions);

            if (!string.IsNullOrWhiteSpace(error))
            {
                return Json(new
                {
                    success = false,
                    message = error
                });
            }

            return Json(new
            {
                success = true,
                message = "Success"
            });
        }

        /// <summary>
        /// Requires MedicalTreatment text and produces the document as the
        /// SendInvestigationsForPatient type.
        /// </summary>
        public ActionResult SendMedicalTreatment(MedicalDocumentModel medicalDocumentModel)
        {
            if (string.IsNullOrWhiteSpace(medicalDocumentModel.MedicalTreatment))
            {
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("doctorarea.medical.treatment.no.medicine")
                });
            }

            var error = SendMedicalDocumentsForConsultation(medicalDocumentModel, MedicalDocumentTypeName.SendInvestigationsForPatient);

            if (!string.IsNullOrWhiteSpace(error))
            {
                return Json(new
                {
                    success = false,
                    message = error
                });
            }

            return Json(new
            {
                success = true,
                message = "Success"
            });
        }

        #endregion
    }
}
