/*
 * Serves the consultation room's medical-document questionnaires. It validates submitted answers,
 * returns a rendered questionnaire form, and saves either a doctor's medical report or a
 * per-patient questionnaire. Saved answers are turned into PDF files, stored as downloads linked
 * to customer medical documents, and patients are emailed. It also lists required questionnaires
 * that are still open. Both save actions first check that the signed-in customer is the
 * consultation's doctor, then persist answers through the questionnaire service, then call
 * GeneratePDFDocument, which takes its signature and picture from the signed-in doctor's record.
 * In group consultations both the participants and the consultation's main customer are handled,
 * and each action answers with a JSON object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Questionnaire;
using Nop.Web.Controllers;
using Nop.Web.Framework;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Doctor.Models;
using Nop.Web.Helpers;
using System.IO;
using Nop.Services.Common;

namespace Doctor.Controllers
{
    public partial class RoomController : BasePublicController
    {
        #region Questionnaire

        /// <summary>
        /// Checks every distinct question once per section and collects at most one error per
        /// question there. Choice questions arrive as one row per answer, so a question can span
        /// several rows. With continueEditing set, the required checks are skipped but length
        /// limits still apply. A null consentAccepted is reported as true. Example: a required text
        /// question holding only spaces gives RequiredAnswer when finishing; with continueEditing
        /// set, a 300-character input against FieldsMaxLength 255 gives TooLong instead.
        /// </summary>
        public ActionResult ValidateQuestionnaire(List<QuestionnaireResponseDetailModel> questionnaireResponseDetails, bool continueEditing = false, bool? consentAccepted = null)
        {
            var errorMessages = new List<object>();

            var sectionIds = questionnaireResponseDetails.Select(q => q.SectionId).Distinct();

            foreach (var sectionId in sectionIds)
            {
                // A question id that appears under two sections is validated, and can be reported,
                // once for each section.
                var questionIds = questionnaireResponseDetails.Where(q => q.SectionId == sectionId).Select(q => q.QuestionId).Distinct();

                foreach (var questionId in questionIds)
                {
                    string errorMessage = string.Empty;
                    // The first row for the question is searched across the whole list, not only
                    // this section. Its IsText, IsRequired and FieldsMaxLength stand for the whole
                    // question.
                    var responseDetailModel = questionnaireResponseDetails.FirstOrDefault(q => q.QuestionId == questionId);

                    if (responseDetailModel.IsText)
                    {
                        // A null UserInput passes the length test below, because the
                        // null-conditional length compares as false.
                        if (!continueEditing && responseDetailModel.IsRequired && string.IsNullOrWhiteSpace(responseDetailModel.UserInput))
                        {
                            errorMessage = _localizationService.GetResource("ConsultationRoom.MedicalReport.RequiredAnswer");
                        }
                        else if (responseDetailModel.UserInput?.Length > responseDetailModel.FieldsMaxLength)
                        {
                            errorMessage = _localizationService.GetResource("ConsultationRoom.MedicalReport.AnswerLength.TooLong");
                        }
                    }
                    else if (!responseDetailModel.IsText)
                    {
                        // A required choice question fails only when every one of its rows has a
                        // null AnswerId, so one selected answer is enough.
                        if (!continueEditing && responseDetailModel.IsRequired && questionnaireResponseDetails.All(r => r.QuestionId != questionId || r.AnswerId == null))
                        {
                            errorMessage = _localizationService.GetResource("ConsultationRoom.MedicalReport.RequiredAnswer");
                        }
                        else
                        {
                            var answers = questionnaireResponseDetails.Where(r => r.QuestionId == questionId);

                            // Rows flagged HasUserInput need free text beside the chosen answer.
                            // This test uses IsNullOrEmpty, so whitespace passes here, unlike the
                            // text-question check above.
                            if (!continueEditing && answers.Any(r => r.HasUserInput && string.IsNullOrEmpty(r.UserInput)))
                            {
                                errorMessage = _localizationService.GetResource("ConsultationRoom.MedicalReport.RequiredUserInput");
                            }
                            else if (answers.Any(r => r.UserInput?.Length > responseDetailModel.FieldsMaxLength))
                            {
                                errorMessage = _localizationService.GetResource("ConsultationRoom.MedicalReport.AnswerLength.TooLong");
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessages.Add(new
                        {
                            questionId = responseDetailModel.QuestionId,
                            sectionId = responseDetailModel.SectionId,
                            errorMessage = errorMessage
                        });
                    }
                }
            }

            // validationResult is true only when no question produced a message.
            return Json(new
            {
                validationResult = !errorMessages.Any(),
                errorMessages = errorMessages,
                consentAccepted = (consentAccepted ?? true)
            });
        }

        /// <summary>
        /// Builds the questionnaire view model and returns it as rendered HTML in Data. An unknown
        /// questionnaire id gives Success false with empty Data. The consultation is used without a
        /// null check.
        /// </summary>
        [HttpPost]
        public ActionResult GetMedicalDocQuestionnaireById(int questionnaireId, int consultationId)
        {
            var questionnaireHeader = _questionnaireService.GetQuestionnaireById(questionnaireId);
            if (questionnaireHeader == null) return Json(new
            {
                Data = "",
                Success = false,
            });
            var serviceQuestionnaire = _questionnaireService.BuildQuestionnaire(questionnaireHeader);

            var consultation = _doctorService.GetConsultationById(consultationId);

            serviceQuestionnaire.ForGroupConsultation = consultation.IsGroupConsultation;

            if (consultation.IsGroupConsultation)
            {
                // Participant value 0 means all patients. SaveMedicalDocumentQuestionnaire treats
                // selectedPatientId 0 in a group consultation the same way, saving once for each
                // patient.
                serviceQuestionnaire.SelectedParticipantId = 0;
                serviceQuestionnaire.ConsultationParticipants.Add(new SelectListItem()
                {
                    Text = _localizationService.GetResource("DoctorArea.Consultation.Medical.Document.ForAllPatients"),
                    Value = "0"
                });

                // Participants are added first and the main customer last. Example: with two
                // participants, the list gains four entries: all patients, the two participants,
                // then the main customer.
                serviceQuestionnaire.ConsultationParticipants.AddRange(consultation.ConsultationParticipants
                    .Select(x => new SelectListItem()
                    {
                        Text = x.Customer.FullName,
                        Value = x.CustomerId.ToString()
                    })
                    .ToList());

                serviceQuestionnaire.ConsultationParticipants.Add(new SelectListItem()
                {
                    Text = consultation.Customer.FullName,
                    Value = consultation.CustomerId.ToString()
                });
            }

            // The partial view is resolved relative to the Customer views folder.
            return Json(new
            {
                Data = RenderPartialViewToString("../Customer/_CompleteMedicalDocumentsQuestionnaire", serviceQuestionnaire),
                Success = true,
            });
        }

        /// <summary>
        /// Updates an existing response header. The steps run in order: access check, optional PDF,
        /// replacement of the answers, locking, then patient emails. Finished in the reply mirrors
        /// !continueEditing.
        /// </summary>
        [HttpPost]
        public ActionResult SaveMedicalReport(List<QuestionnaireResponseDetailModel> questionnaireResponseDetails, int questionnaireResponseHeaderId, bool continueEditing, bool generateDocument)
        {
            // The header is dereferenced without a null check, so an unknown id throws rather than
            // returning JSON.
            var questionnaireResponseHeader = _questionnaireService.GetQuestionnaireResponseHeaderById(questionnaireResponseHeaderId);

            //Access Validation
            if (questionnaireResponseHeader.Consultation.OnlineNutritionist.CustomerId != _workContext.CurrentCustomer.Id)
            {
                // The message is formatted with the full name of the consultation's own doctor.
                return Json(new
                {
                    Success = false,
                    Error = true,
                    Response = string.Format(_localizationService.GetResource("DoctorArea.ConsultationRoom.SecondaryDoctor.UnavailableAction"),
                        questionnaireResponseHeader.Consultation.OnlineNutritionist.FullName)
                });
            }

            //Try Generate Doc
            if (generateDocument)
            {
                // The PDF is generated before any answers are saved. A failure therefore returns
                // early and leaves the stored answers and the editable flag unchanged. An
                // exception message containing 404 or "not found" maps to the external-resource
                // message; any other error maps to the generic one.
                try
                {
                    // The JsonResult returned here is discarded; only an exception changes the
                    // outcome.
                    GeneratePDFDocument(questionnaireResponseDetails, questionnaireResponseHeader, MedicalDocumentTypeName.MedicalReport);
                }
                catch (Exception ex)
                {
                    return Json(new
                    {
                        Success = false,
                        Error = true,
                        Response = ex.Message.Contains("404") || ex.Message.ToLower().Contains("not found") ? _localizationService.GetResource("generateDocument.externalResource.notFound") : _localizationService.GetResource("generateDocument.error")
                    });
                }
            }

            //Only update answers and status if questionnaire model allows it
            if (questionnaireResponseHeader.IsEditable)
            {
                // Answers are replaced wholesale: all stored details are deleted, then rebuilt
                // from the submission. When the header is not editable, the submission is ignored,
                // but the PDF and emails below still happen.
                _questionnaireService.DeleteQuestionnaireResponseDetailsByQuestionnaireResponseHeaderId(questionnaireResponseHeaderId);

                var questionnaireResponseDetailList = _questionnaireService.BuildQuestionnaireAnswers(questionnaireResponseDetails, questionnaireResponseHeaderId);

                _questionnaireService.InsertQuestionnaireResponseDetails(questionnaireResponseDetailList);

                //Set to non editable
                if (!continueEditing || generateDocument)
                {
                    // The report is locked when finishing or when a document was generated.
                    // Continuing to edit without a document keeps it editable.
                    questionnaireResponseHeader.IsEditable = false;
                    _questionnaireService.UpdateQuestionnaireResponseHeader(questionnaireResponseHeader);
                }
            }

            // Emails go out only when finishing on a consultation that is not canceled. The test
            // does not look at IsEditable, so resubmitting a locked report emails the patients
            // again.
            if (
                questionnaireResponseHeader.Consultation != null &&
                questionnaireResponseHeader.Consultation.ConsultationStatus != (int)ConsultationStatusEnum.Canceled &&
                continueEditing == false)
            {
                // Each participant plus the main customer receives one email, with the subject
                // looked up in that recipient's language.
                var customers = questionnaireResponseHeader.Consultation.ConsultationParticipants.Select(x => x.Customer).ToList();

                customers.Add(questionnaireResponseHeader.Consultation.Customer);

                foreach (var customer in customers)
                {
                    var customerLanguageId = customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                    // A customer without a stored language falls back to the default admin
                    // language.
                    var languageId = customerLanguageId.HasValue ? customerLanguageId.GetValueOrDefault() : _localizationSettings.DefaultAdminLanguageId;

                    var subject = _localizationService
                        .GetResource(MedicalDocumentTypeName.MedicalReport.GetDescription(), languageId, true, "", false);

                    _workflowMessageService.SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(questionnaireResponseHeader.Consultation, subject, languageId, customer);
                }
            }

            return Json(new
            {
                Success = true,
                Finished = !continueEditing,
            });
        }

        /// <summary>
        /// Gera um Documento PDF e guarda na base de dados como um DownloadFile e associado com a entidade consultation.
        /// Documento criado a partir da Resposta deste questionário.
        /// Ex: Quando é realizado um PQ, é criado um PDF com as respostas, o qual é guardado na ConsultationFile, e na Patient File.
        /// </summary>
        [NonAction]
        public ActionResult GeneratePDFDocument(List<QuestionnaireResponseDetailModel> questionnaireResponseDetails, QuestionnaireResponseHeader questionnaireResponseHeader, MedicalDocumentTypeName documentType, int? participantId = null)
        {
            // The answers are built here only to fill the PDF and are not inserted by this method.
            var questionnaireResponseDetailList = _questionnaireService.BuildQuestionnaireAnswers(questionnaireResponseDetails, questionnaireResponseHeader.Id);

            // PatientId uses participantId when given, otherwise the consultation's main customer.
            // The stored document's CustomerId comes from ForCustomerId instead.
            var documentModel = new MedicalDocumentModel()
            {
                PatientId = participantId ?? questionnaireResponseHeader.Consultation.CustomerId,
                ConsultationId = questionnaireResponseHeader.ConsultationId,
                MedicalReportAnswers = questionnaireResponseDetailList,
                FromDoctorId = questionnaireResponseHeader.Consultation.OnlineNutritionistId,
                QuestionnaireTemplateId = questionnaireResponseHeader.QuestionnaireHeaderId,
            };

            // The logo path is built from a theme setting. When no file exists there, the common
            // helper's logo is used.
            var themeName = _settingService.GetSettingByKey<string>("storeinformationsettings.InputForThemeStyle");

            var logoPath = Server.MapPath($"~/Themes/GrandNodeTheme/Content/templates/{themeName}/logo.png");

            if (!System.IO.File.Exists(logoPath))
            {
                logoPath = DependencyResolver.Current.GetService<Nop.Web.Helpers.CommonHelper>().Logo(false);
            }

            // Signature and profile picture come from the signed-in doctor's record, not from the
            // consultation's doctor.
            var currentDoctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

            // Only the last segment of the picture URL is kept and mapped into the Thumbs folder.
            // A URL ending in /abc.png becomes the server path of /Content/Images/Thumbs/abc.png.
            // A missing picture id gives an empty string, replaced by a default image below.
            var signature = currentDoctor.SignaturePictureId > 0
                ? (Server.MapPath(@"/Content/Images/Thumbs/" + _pictureService.GetPictureUrl(currentDoctor.SignaturePictureId.Value).Split('/').Last()))
                : "";

            var profilePicture = currentDoctor.PictureId > 0
                ? (Server.MapPath(@"/Content/Images/Thumbs/" + _pictureService.GetPictureUrl(currentDoctor.PictureId.Value).Split('/').Last()))
                : "";

            if (string.IsNullOrEmpty(signature))
            {
                signature = Server.MapPath($"~/Themes/GrandNodeTheme/Content/defaults/defaultSignaturePicture.jpg");
            }

            if (string.IsNullOrEmpty(profilePicture))
            {
                profilePicture = Server.MapPath($"~/Themes/GrandNodeTheme/Content/defaults/defaultProfilePicture.jpg");
            }

            var error = string.Empty;
            // The generator may write a message into error, but it is not inspected here.
            var documentBytes = _documentsGeneratorHelper.GenerateMedicalDocument(documentType, logoPath, signature, profilePicture, documentModel, ref error);

            var contentType = "application/pdf";
            var filename = string.Empty;

            // PQ and membership documents are named after the localized questionnaire. Medical
            // reports use a resource string. Any other type keeps an empty file name.
            switch (documentType)
            {
                case MedicalDocumentTypeName.PQ:
                case MedicalDocumentTypeName.MombershipMedicalDocument:
                    filename = questionnaireResponseHeader.QuestionnaireHeader.GetLocalized(x => x.QuestionnaireName);
                    break;
                case MedicalDocumentTypeName.MedicalReport:
                    filename = _localizationService.GetResource("Questionnaire.FileName.MedicalReport");
                    break;
            }

            var fileExtension = ".pdf";
            // The PDF bytes are stored inline in the download, since UseDownloadUrl is false.
            var download = new Nop.Core.Domain.Media.Download
            {
                DownloadGuid = Guid.NewGuid(),
                UseDownloadUrl = false,
                DownloadUrl = "",
                DownloadBinary = documentBytes,
                ContentType = contentType,
                Filename = filename,
                Extension = fileExtension,
                IsNew = true
            };
            // download.Id is read right after this insert, so the medical document record depends
            // on the insert having set it.
            _downloadService.InsertDownload(download);

            var medicalDocument = new MedicalDocuments
            {
                DocumentTitle = filename + fileExtension,
                DownloadId = download.Id,
                SpecialistId = currentDoctor?.Id,
                CustomerId = questionnaireResponseHeader.ForCustomerId,
                CreatedOnUtc = DateTime.UtcNow,
                ConsultationId = questionnaireResponseHeader.ConsultationId,
                MedicalDocumentType = documentType.ToString()
            };
            _customerService.InsertCustomerMedicalDocument(medicalDocument);

            // For a group medical report, the document above is followed by one copy per
            // participant, all carrying the same answers.
            if (documentType == MedicalDocumentTypeName.MedicalReport && questionnaireResponseHeader.Consultation.IsGroupConsultation)
            {
                GenerateMedicalReportsForParticipants(questionnaireResponseHeader, questionnaireResponseDetailList,
                    contentType, filename, fileExtension, currentDoctor?.Id, documentType,
                    logoPath, signature, profilePicture, error);
            }

            // Callers in this file ignore this result; failures reach them only as exceptions.
            return Json(new
            {
                Success = true,
            });
        }

        /// <summary>
        /// Creates one PDF, download and medical document per participant, reusing the name, images
        /// and answers from the main document. The main customer is not included because
        /// GeneratePDFDocument already covers them.
        /// </summary>
        private void GenerateMedicalReportsForParticipants(QuestionnaireResponseHeader questionnaireResponseHeader, List<QuestionnaireResponseDetail> answers,
            string contentType, string filename, string fileExtension, int? currentDoctorId, MedicalDocumentTypeName documentType,
            string logoPath, string signature, string profilePicture, string error)
        {
            foreach (var participantId in questionnaireResponseHeader.Consultation.ConsultationParticipants.Select(cp => cp.CustomerId))
            {
                var documentModel = new MedicalDocumentModel()
                {
                    PatientId = participantId,
                    ConsultationId = questionnaireResponseHeader.ConsultationId,
                    MedicalReportAnswers = answers,
                    FromDoctorId = questionnaireResponseHeader.Consultation.OnlineNutritionistId,
                    QuestionnaireTemplateId = questionnaireResponseHeader.QuestionnaireHeaderId,
                };

                // error is a by-value parameter here, so anything the generator writes stays local
                // to this loop.
                var documentBytes = _documentsGeneratorHelper.GenerateMedicalDocument(documentType, logoPath, signature, profilePicture, documentModel, ref error);

                var download = new Nop.Core.Domain.Media.Download
                {
                    DownloadGuid = Guid.NewGuid(),
                    UseDownloadUrl = false,
                    DownloadUrl = "",
                    DownloadBinary = documentBytes,
                    ContentType = contentType,
                    Filename = filename,
                    Extension = fileExtension,
                    IsNew = true
                };
                _downloadService.InsertDownload(download);

                var medicalDocument = new MedicalDocuments
                {
                    DocumentTitle = filename + fileExtension,
                    DownloadId = download.Id,
                    SpecialistId = currentDoctorId,
                    CustomerId = participantId,
                    CreatedOnUtc = DateTime.UtcNow,
                    ConsultationId = questionnaireResponseHeader.Consultation.Id,
                    MedicalDocumentType = documentType.ToString()
                };
                _customerService.InsertCustomerMedicalDocument(medicalDocument);
            }
        }

        /// <summary>
        /// Creates new, already locked response headers, one for each targeted patient. Any
        /// exception is turned into a generic error reply, but patients saved before the failure
        /// keep their headers, answers and documents.
        /// </summary>
        [HttpPost]
        public ActionResult SaveMedicalDocumentQuestionnaire(List<QuestionnaireResponseDetailModel> questionnaireResponseDetails, int consultationId, int questionnaireHeaderId, int customerId, bool generatePDF = true, int selectedPatientId = 0)
        {
            try
            {
                var consultation = _doctorService.GetConsultationById(consultationId);

                //Access Validation
                if (consultation.OnlineNutritionist.CustomerId != _workContext.CurrentCustomer.Id)
                {
                    return Json(new
                    {
                        Success = false,
                        Response = string.Format(_localizationService.GetResource("DoctorArea.ConsultationRoom.SecondaryDoctor.UnavailableAction"),
                            consultation.OnlineNutritionist.FullName)
                    });
                }

                #region Group Consultation Validations

                // A single patient is saved for a non-group consultation, or for a group
                // consultation with a patient selected. A group consultation with selection 0
                // saves for everyone.
                if (consultation.IsGroupConsultation && selectedPatientId != 0
                    || !consultation.IsGroupConsultation)
                {
                    // Example: a non-group consultation with selectedPatientId 0 and customerId 42
                    // targets patient 42. That id must be the main customer or a participant,
                    // otherwise the error is returned and nothing is saved.
                    var patientId = selectedPatientId != 0 ? selectedPatientId : customerId;
                    if (patientId != consultation.CustomerId && !consultation.ConsultationParticipants.Any(x => x.CustomerId == patientId))
                        return Json(new { Success = false, Error = _localizationService.GetResource("MedicalDocument.Questionnaire.Error") });

                    SaveMedicalDocumentQuestionnaireForPatient(questionnaireResponseDetails, consultationId, questionnaireHeaderId,
                        patientId, generatePDF);
                }
                else
                {
                    // Every participant plus the main customer gets a separate header, answer set,
                    // PDF and email from the same submitted answers.
                    var patients = consultation.ConsultationParticipants.Select(x => x.CustomerId).ToList();
                    patients.Add(consultation.CustomerId);

                    foreach (var patient in patients)
                    {
                        SaveMedicalDocumentQuestionnaireForPatient(questionnaireResponseDetails, consultationId, questionnaireHeaderId, patient, generatePDF);
                    }
                }

                #endregion

                // The consultation is fetched again only to read its doctor id.
                var nutriId = _doctorService.GetConsultationById(consultationId).OnlineNutritionistId;
                var consultationsDaysDifferenceMedicalDocumentsFromSettings = _onlinePractitionerSettings.ConsultationsDaysDifferenceMedicalDocuments;
                // The unfinished-documents flag is computed for the posted customerId, not for
                // selectedPatientId. It covers finished consultations within the configured day
                // range for this doctor.
                var finishedConsultationsIds = _doctorService.GetFinishedConsultationsIdsForCustomer(customerId, consultationsDaysDifferenceMedicalDocumentsFromSettings, nutriId, true);
                return Json(new
                {
                    Success = true,
                    unfinishedMedicalDocuments = _questionnaireService.HasUnfinishedMedicalDocuments(finishedConsultationsIds, false)
                });
            }

            catch
            {
                // Any exception, including one from PDF generation or an unknown consultation, is
                // reduced to this one localized message without detail.
                return Json(new
                {
                    Success = false,
                    Error = _localizationService.GetResource("MedicalDocument.Questionnaire.Error")
                });
            }
        }

        /// <summary>
        /// The header is inserted before the answers are built, so its Id is available to tie the
        /// answers to it. It is created non-editable and assigned to the signed-in customer.
        /// </summary>
        private void SaveMedicalDocumentQuestionnaireForPatient(List<QuestionnaireResponseDetailModel> questionnaireResponseDetails, int consultationId, int questionnaireHeaderId, int customerId, bool generatePDF = true)
        {
            var questionnaireResponseHeader = new QuestionnaireResponseHeader()
            {
                ConsultationId = consultationId,
                QuestionnaireHeaderId = questionnaireHeaderId,
                AssignedToId = _workContext.CurrentCustomer.Id,
                ForCustomerId = customerId,
                IsEditable = false,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };
            _questionnaireService.InsertQuestionnaireResponseHeader(questionnaireResponseHeader);

            var questionnaireResponseDetailList = _questionnaireService.BuildQuestionnaireAnswers(questionnaireResponseDetails, questionnaireResponseHeader.Id);
            _questionnaireService.InsertQuestionnaireResponseDetails(questionnaireResponseDetailList);

            if (generatePDF)
            {
                // The PDF is produced as a PQ document, with customerId passed as the patient.
                GeneratePDFDocument(questionnaireResponseDetails, questionnaireResponseHeader, MedicalDocumentTypeName.PQ, customerId);
            }

            if (questionnaireResponseHeader.Consultation != null && questionnaireResponseHeader.Consultation.ConsultationStatus != (int)ConsultationStatusEnum.Canceled)
            {
                // The email subject is the questionnaire name localized into the patient's
                // language, falling back to the default admin language.
                var customerLanguageId = questionnaireResponseHeader.ForCustomer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                var languageId = customerLanguageId.HasValue ? customerLanguageId.GetValueOrDefault() : _localizationSettings.DefaultAdminLanguageId;

                _workflowMessageService
                    .SendMedicalDocumentEmittedFromPatientFileForConsultationEmail(
                        questionnaireResponseHeader.Consultation,
                        questionnaireResponseHeader.QuestionnaireHeader.GetLocalized(qh => qh.QuestionnaireName, languageId),
                        languageId,
                        questionnaireResponseHeader.ForCustomer
                    );
            }
        }

        /// <summary>
        /// When medical documents are enabled, lists the medical-document questionnaires for the
        /// consultation's doctor and topic that are not yet completed for this consultation and
        /// whose FinishDuringConsultationDateUTC lies before the consultation start. When disabled,
        /// the list is empty.
        /// </summary>
        [HttpPost]
        public ActionResult GetUncompletedRequiredMedicalDocumentsQuestionnaires(int consultationId)
        {
            var uncompletedMedicalDocList = new List<UncompletedMedicalDocumentQuestionnaire>();
            var medicalDocumentsEnabled = _settingService.GetSettingByKey<bool>("onlinepractitionersettings.medicaldocumentsenabled");

            if (medicalDocumentsEnabled)
            {
                var consultation = _doctorService.GetConsultationById(consultationId);

                // Only the single topic mapped to the chosen consultation type is used in the
                // lookup.
                var topicIds = new List<int>()
                    { consultation.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopicId };

                var uncompletedRequiredMedicalDocs =
                    _questionnaireService.GetQuestionnairesByType(Nop.Core.Domain.Questionnaire.QuestionnaireTypes.MedicalDocument, true,
                        null, consultation.OnlineNutritionistId, topicIds);

                foreach (var uncompleteDoc in uncompletedRequiredMedicalDocs)
                {
                    // A null start date counts as now. Otherwise StartDate is treated as local
                    // time and converted to UTC, giving the same value on every pass of the loop.
                    var consultationDate = consultation.StartDate == null
                        ? DateTime.UtcNow
                        : _dateTimeHelper.ConvertToUtcTime(consultation.StartDate.Value, DateTimeKind.Local);

                    // Example: a consultation starting at 10:00 UTC and a questionnaire with a
                    // finish time of 09:00 UTC that is still incomplete is listed; with a finish
                    // time of 11:00 UTC it is not.
                    if (!_questionnaireService.IsQuestionnaireCompleted(consultationId, uncompleteDoc.Id)
                        && consultationDate > uncompleteDoc.FinishDuringConsultationDateUTC)
                    {
                        uncompletedMedicalDocList.Add(new UncompletedMedicalDocumentQuestionnaire()
                        {
                            QuestionnaireName = uncompleteDoc.GetLocalized(x => x.QuestionnaireName),
                            IssueObligationTypeId = uncompleteDoc.IssueObligation ?? 3
                        });
                    }
                }
            }

            return Json(new
            {
                UncompletedMedicalDocuments = uncompletedMedicalDocList
            });
        }

        #endregion
    }
}
