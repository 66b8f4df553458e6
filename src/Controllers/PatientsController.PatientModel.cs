/*
 * Builds the doctor-side view of one patient by filling a PatientModel for a given customer and
 * the practitioner passed as onlineNutritionist. PreparePacientModel mutates the supplied model in
 * place through a long fixed sequence of service calls. It covers personal data, uploaded files,
 * consultation and doctor dropdowns, questionnaires, consultation summaries, button flags,
 * history, unfinished reports, recommendations and vital parameters. Several locals are computed
 * once and reused by later regions: nextAppointment, lastAppointment, topDays, statusIdList and
 * consultationsHistory. The order of these regions therefore matters, and the method also writes a
 * tooltip into ViewBag for the view it feeds.
 */
using Doctor.Models;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Questionnaire;
using Nop.Core.Domain.VitalParameters;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;

namespace Doctor.Controllers
{
    public partial class PatientsController : BasePublicController
    {
        /// <summary>
        /// Marked NonAction so MVC routing never exposes this helper as an action. A null customer
        /// leaves the model untouched. Otherwise onlineNutritionist must be non-null, because its
        /// Id is read throughout. The code calls Add on the model's nested lists and sub-models, so
        /// those must already exist on the PatientModel the caller passes in.
        /// </summary>
        [NonAction]
        public virtual void PreparePacientModel(Customer customer, PatientModel patientModel, OnlineNutritionist onlineNutritionist)
        {
            if (customer != null)
            {
                patientModel.Id = customer.Id;
                patientModel.CustomerFName = customer.FirstName;
                patientModel.CustomerLName = customer.LastName;
                // The birth date is stored as a customer attribute string and is null when the
                // customer never set it. In that case the age block is skipped and CustomerAge
                // keeps its default.
                patientModel.CustomerDOB = customer.GetAttribute<string>(SystemCustomerAttributeNames.DateOfBirth);

                if (patientModel.CustomerDOB != null)
                {
                    // The stored value is split on '-' and rejoined with '/' in the same order, so
                    // "1985-03-07" becomes "1985/03/07". The value must have at least three
                    // dash-separated parts, or split[2] is out of range.
                    string[] split = patientModel.CustomerDOB.Split('-');
                    patientModel.CustomerDOB = split[0] + "/" + split[1] + "/" + split[2];

                    // The raw attribute is read again rather than the reformatted string, and
                    // parsed exactly as yyyy-MM-dd in the invariant culture. A stored value in any
                    // other shape throws FormatException here.
                    DateTime day = DateTime.ParseExact(customer.GetAttribute<string>(SystemCustomerAttributeNames.DateOfBirth), "yyyy-MM-dd", CultureInfo.InvariantCulture);

                    // The age text is the number from CommonHelper.GetAgeFromBirthDay, then a
                    // space, then the localized "common.years" resource, for example "38 "
                    // followed by that resource.
                    patientModel.CustomerAge = CommonHelper.GetAgeFromBirthDay(day).ToString() + " " + _localizationService.GetResource("common.years");
                }

                patientModel.CustomerEmail = customer.Email;
                patientModel.CustomerPhone = customer.GetAttribute<string>(SystemCustomerAttributeNames.Phone);

                patientModel.CustomerGender = customer.GetAttribute<string>(SystemCustomerAttributeNames.Gender);

                // A legal supervisor record is looked up for the patient. When one exists, its
                // contact data is copied into a LegalSupervisorModel for display.
                var legalSupervisor = _customerService.GetLegalSupervisorByRepresentedCustomerId(customer.Id);

                if (legalSupervisor != null)
                {
                    patientModel.LegalSupervisor = new LegalSupervisorModel()
                    {
                        FirstName = legalSupervisor.FirstName,
                        LastName = legalSupervisor.LastName,
                        Email = legalSupervisor.Email,
                        PhoneNumber = legalSupervisor.PhoneNumber
                    };
                    // IsRepresentedPatient becomes true only when a supervisor exists and the
                    // customer has no email. Without a supervisor it keeps the model's default.
                    // The vital parameter sections near the end are skipped when it is true.
                    patientModel.IsRepresentedPatient = customer.Email == null;
                }

                # region consultation files
                // Specialty ids are computed from the patient id and the practitioner id. They are
                // then passed as the filter for the patient's own document list that feeds
                // CustomerUploadedFilesList.
                var specIds = _doctorService.GetAllConsultationsSpecialtiesByDoctorIdAndCustomerId(patientModel.Id, onlineNutritionist.Id);
                var consultationFiles = _customerService.GetDocumentByCustomer(patientModel.Id, null, true, specIds);

                int maxInterval;
                // Reads the interval straight from the setting store by key, falling back to 0
                // when the key is absent. It only bounds the last-consultation lookup used for the
                // file lists below.
                maxInterval = _settingService
                     .GetSettingByKey("DoctorPatients.Listing.MaxIntervalForDisplayingPatient", 0);

                // Both lookups are scoped to this practitioner. Either may return null, which
                // leaves the matching file list empty.
                var lastDoctorConsultation = _doctorService.GetLastConsultationForCustomer(patientModel.Id, maxInterval, onlineNutritionist.Id);
                var nextDoctorAppointment = _doctorService.GetNextPendingConsultation(patientModel.Id, onlineNutritionist.Id);

                var lastConsultationUploadedFilesList = new List<ConsultationUploadedFile>();
                var nextConsultationUploadedFilesList = new List<ConsultationUploadedFile>();

                // Each consultation found contributes its uploaded files to a local list. That
                // list is mapped to UploadedFileModel below, so an absent consultation just yields
                // no rows.
                if (lastDoctorConsultation != null)
                {
                    var files = _doctorService.GetConsultationFilesByConsultationId(lastDoctorConsultation.Id);
                    lastConsultationUploadedFilesList.AddRange(files);

                }

                if (nextDoctorAppointment != null)
                {
                    var files = _doctorService.GetConsultationFilesByConsultationId(nextDoctorAppointment.Id);
                    nextConsultationUploadedFilesList.AddRange(files);
                }

                if (lastConsultationUploadedFilesList.Count > 0)
                {
                    foreach (var item in lastConsultationUploadedFilesList)
                    {
                        var uploadedFile = new UploadedFileModel();
                        uploadedFile.CustomerId = item.CustomerId;
                        // A file without a Download record gets a null DownloadGuid instead of
                        // throwing.
                        uploadedFile.DownloadGuid = item.Download?.DownloadGuid;
                        uploadedFile.Title = item.Title;
                        // CreatedOnUtc is converted to the user's time zone and formatted as
                        // day/month/four-digit year with 24-hour time, using the invariant culture
                        // so separators do not change with the server culture.
                        uploadedFile.UploadedOn = _dateTimeHelper.ConvertToUserTime(item.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                        // Customer, Consultation and Consultation.DoctorAppointment are
                        // dereferenced without checks, so each file's navigation chain must be
                        // loaded and non-null.
                        uploadedFile.UploadedBy = item.Customer.FullName;
                        uploadedFile.ConsultationId = item.Consultation.Id;
                        uploadedFile.ConsultationDate = item.Consultation.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy");
                        uploadedFile.DeletedBy = item.DeletedBy;
                        // DeletedOnUTC is converted to user time only when it has a value,
                        // otherwise null is kept. Despite the property name, the stored result is
                        // in user time.
                        uploadedFile.DeletedOnUTC = item.DeletedOnUTC.HasValue ? _dateTimeHelper.ConvertToUserTime((DateTime)item.DeletedOnUTC, DateTimeKind.Utc) : item.DeletedOnUTC;

                        patientModel.PatientFiles.LastConsultationUploadedFilesList.Add(uploadedFile);
                    }
                }

                if (nextConsultationUploadedFilesList.Count > 0)
                {
                    // Same mapping as the last-consultation loop, but the rows go to
                    // NextConsultationUploadedFilesList.
                    foreach (var item in nextConsultationUploadedFilesList)
                    {
                        var uploadedFile = new UploadedFileModel();
                        uploadedFile.CustomerId = item.CustomerId;
                        uploadedFile.DownloadGuid = item.Download?.DownloadGuid;
                        uploadedFile.Title = item.Title;
                        uploadedFile.UploadedOn = _dateTimeHelper.ConvertToUserTime(item.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                        uploadedFile.UploadedBy = item.Customer.FullName;
                        uploadedFile.ConsultationId = item.Consultation.Id;
                        uploadedFile.ConsultationDate = item.Consultation.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy");
                        uploadedFile.DeletedBy = item.DeletedBy;
                        uploadedFile.DeletedOnUTC = item.DeletedOnUTC.HasValue ? _dateTimeHelper.ConvertToUserTime((DateTime)item.DeletedOnUTC, DateTimeKind.Utc) : item.DeletedOnUTC;

                        patientModel.PatientFiles.NextConsultationUploadedFilesList.Add(uploadedFile);
                    }
                }

                // The patient's own documents are mapped without any consultation fields, and they
                // carry the Shared flag instead.
                foreach (var item in consultationFiles)
                {
                    patientModel.PatientFiles.CustomerUploadedFilesList.Add(new UploadedFileModel()
                    {
                        CustomerId = item.CustomerId,
                        DownloadGuid = item.Download?.DownloadGuid,
                        Title = item.Title,
                        UploadedBy = item.Customer.FullName,
                        UploadedOn = _dateTimeHelper.ConvertToUserTime(item.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                        Shared = item.Shared
                    });
                }
                #endregion

                #region consultation dropdown

                // Loads practitioners for the consultation dropdown and drops the one whose
                // CustomerId is the logged-in customer, so the current user is not offered as a
                // choice.
                var onlineNutritionists = _onlineNutritionistService.GetAllOnlineNutritionists(null, null, null, null, null, null, 0, 1).Where(x => x.CustomerId != _workContext.CurrentCustomer.Id);

                // A localized placeholder with value "0" is added first and preselected, so a
                // posted value of 0 means no doctor was chosen.
                patientModel.DropDownConsultations.OnlineNutritionists.Add(
                    new SelectListItem()
                    {
                        Text = _localizationService.GetResource("Doctor.InternalLetter.SelectDoctor"),
                        Value = "0",
                        Selected = true
                    });

                foreach (var item in onlineNutritionists)
                {
                    patientModel.DropDownConsultations.OnlineNutritionists.Add(new SelectListItem()
                    {
                        Text = item.FullName,
                        Value = item.Id.ToString()
                    });
                }

                // Doctors eligible for sharing this patient are fetched for this practitioner and
                // customer. They follow the same pattern: a preselected "0" placeholder, then one
                // item per doctor keyed by Id.
                var sharingDoctors = _onlineNutritionistService.GetDoctorsForSharingPatient(onlineNutritionist.Id, customer.Id);

                patientModel.ForSharingDoctors.SharingDoctorsList.Add(
                    new SelectListItem()
                    {
                        Text = _localizationService.GetResource("SharePatient.Modal.Doctor.Select"),
                        Value = "0",
                        Selected = true
                    });

                foreach (var item in sharingDoctors)
                {
                    patientModel.ForSharingDoctors.SharingDoctorsList.Add(new SelectListItem()
                    {
                        Text = item.FullName,
                        Value = item.Id.ToString()
                    });
                }

                // This status set is reused by the last-consultations dropdown, by
                // CanSendMedicalDocuments and by hasRecentConsultation further down.
                var statusIdList = new List<ConsultationStatus>()
                {
                    ConsultationStatus.Completed,
                    ConsultationStatus.Pending,
                    ConsultationStatus.Paid
                };

                // topDays is the look-back window in days for medical documents. It is reused for
                // the tooltip text and the unfinished-report queries.
                int topDays = _onlinePractitionerSettings.ConsultationsDaysDifferenceMedicalDocuments;
                var lastConsultations = _doctorService.GetAllConsultationsByDoctorIdAndCustomerId(customer.Id, onlineNutritionist.Id, statusIdList, topDays, null);
                var nextConsultations = _doctorService.GetFuturePendingConsultationsByCustomerId(customer.Id, onlineNutritionist.Id, 0);

                // This repeats the query of the line above with identical arguments.
                // CanSendMedicalDocuments is therefore true exactly when lastConsultations is
                // non-empty.
                patientModel.CanSendMedicalDocuments = _doctorService.GetAllConsultationsByDoctorIdAndCustomerId(customer.Id, onlineNutritionist.Id, statusIdList, topDays, null).Any();

                // Consultations without a DoctorAppointment are skipped. Each item's text is "#",
                // the id, the "OnDate" resource, then the date and time. For example, id 42 gives
                // "#42 <OnDate> <date time>", with " - " and the group label appended for group
                // consultations. If GetAppointmentDateAndHour returns null, the date part is
                // empty.
                foreach (var consultation in lastConsultations)
                {
                    if (consultation.DoctorAppointment != null)
                    {
                        patientModel.DropDownConsultations.LastConsultations.Add(new SelectListItem()
                        {
                            Text = "#" + consultation.Id + " " + _localizationService.GetResource("MedicalDocuments.Consultation.OnDate") + " " + CommonHelper.GetAppointmentDateAndHour(consultation)?.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) + (consultation.IsGroupConsultation ? " - " + _localizationService.GetResource("customer.consultation.groupconsultation") : ""),
                            Value = consultation.Id.ToString()
                        });
                    }
                }

                // Future pending consultations are listed with date only, no hour, and the same
                // skip rule for a missing DoctorAppointment applies.
                foreach (var item in nextConsultations)
                {
                    if (item.DoctorAppointment != null)
                    {
                        patientModel.DropDownConsultations.SendFileConsultations.Add(
                            new SelectListItem()
                            {
                                Text = "#" + item.Id + " " + _localizationService.GetResource("MedicalDocuments.Consultation.OnDate") + " " + item.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + (item.IsGroupConsultation ? " - " + _localizationService.GetResource("customer.consultation.groupconsultation") : ""),
                                Value = item.Id.ToString()
                            });
                    }
                }

                // The send-file dropdown lists future consultations first and then the past ones.
                // It holds the same SelectListItem objects as LastConsultations.
                patientModel.DropDownConsultations.SendFileConsultations.AddRange(patientModel.DropDownConsultations.LastConsultations);

                // Preselects the first consultation of the raw list, or 0 when there is none. That
                // consultation may have been left out of the dropdown if it had no
                // DoctorAppointment.
                patientModel.DropDownConsultations.SelectedConsultationId = lastConsultations.Any() ? lastConsultations.FirstOrDefault().Id : 0;

                // Prefers the first upcoming consultation. When none exist, it falls back to the
                // value chosen for SelectedConsultationId, which may itself be 0.
                patientModel.DropDownConsultations.SendFileConsultationId = nextConsultations.Any() ? nextConsultations.FirstOrDefault().Id : patientModel.DropDownConsultations.SelectedConsultationId;

                // Participant choices: "0" stands for all patients of the consultation, and the
                // second entry is this customer keyed by customer Id.
                patientModel.DropDownConsultations.ConsultationParticipants.Add(
                    new SelectListItem()
                    {
                        Text = _localizationService.GetResource("DoctorArea.Consultation.Medical.Document.ForAllPatients"),
                        Value = "0"
                    }
                );

                patientModel.DropDownConsultations.ConsultationParticipants.Add(
                    new SelectListItem()
                    {
                        Text = customer.FullName,
                        Value = customer.Id.ToString()
                    }
                );
                #endregion

                // These three settings gate the recurring, general and per-consultation
                // questionnaire sections below. A section whose flag is off leaves its lists
                // empty.
                patientModel.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;
                patientModel.ShowPatientGeneralQuestionnaires = _customerSettings.ShowPatientGeneralQuestionnaires;
                patientModel.ShowPatientRecurrentQuestionnaires = _customerSettings.ShowPatientRecurrentQuestionnaires;

                // nextAppointment repeats the earlier next-consultation query, since
                // patientModel.Id equals customer.Id. lastAppointment uses a different method
                // whose interval comes from the typed practitioner settings, not the key read for
                // the file lists.
                var nextAppointment = _doctorService.GetNextPendingConsultation(customer.Id, onlineNutritionist.Id);
                var lastAppointment = _doctorService.GetLastConsultationForCustomerByOnlineNutritionistId(customer.Id, onlineNutritionist.Id, _onlinePractitionerSettings.MaxIntervalForDisplayingPatient);

                //recurring
                if (patientModel.ShowPatientRecurrentQuestionnaires)
                {
                    // Stamps the recurrence sub-model with the customer and doctor ids. The
                    // assigned, unassigned and answered recurrent questionnaires are then loaded;
                    // PrepareCustomerUnassignedQuestionnaires writes into patientModel itself.
                    patientModel.QuestionnaireRecurrenceModel.CustomerId = customer.Id;
                    patientModel.QuestionnaireRecurrenceModel.DoctorId = onlineNutritionist.Id;
                    patientModel.AssignedRecurrentQuestionnairesList = PrepareAssignedRecurrentQuestionnaires(customer.Id, onlineNutritionist.Id);
                    PrepareCustomerUnassignedQuestionnaires(customer.Id, patientModel, onlineNutritionist.Id);
                    patientModel.AnsweredRecurrentQuestionnaires = _questionnaireService.GetAnsweredRecurrentQuestionnairesForCustomer(customer.Id);
                }

                //general per customer
                if (patientModel.ShowPatientGeneralQuestionnaires)
                {
                    // General (type G) questionnaire responses of the customer are ordered by last
                    // update and then by questionnaire name. Each one is then expanded into a full
                    // questionnaire via BuildQuestionnaire.
                    List<QuestionnaireResponseHeader> responseHeadersGeneralQ = _questionnaireService
                    .GetQuestionnaireResponseHeadersByCustomerIdAndType(QuestionnaireTypes.G, customer.Id, false).OrderBy(x => x.UpdatedOnUtc).ThenBy(x => x.QuestionnaireHeader.QuestionnaireName).ToList();
                    foreach (var item in responseHeadersGeneralQ)
                    {
                        var questionnaire = _questionnaireService.BuildQuestionnaire(item, false, false);
                        patientModel.GeneralPatientQuestionnairesList.Add(questionnaire);
                    }
                }

                //for selected consultation
                if (patientModel.ShowPatientQuestionnaires)
                {
                    if (nextAppointment != null)
                    {
                        // Customer questionnaires of the next consultation are ordered by
                        // IsEditable, so non-editable ones come before editable ones, then by
                        // update time and name.
                        List<QuestionnaireResponseHeader> responseHeaders = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.CUST, nextAppointment.Id, null, true, customer.Id).OrderBy(x => x.IsEditable).ThenBy(x => x.UpdatedOnUtc).ThenBy(x => x.QuestionnaireHeader.QuestionnaireName).ToList();

                        foreach (var item in responseHeaders)
                        {
                            var questionnaire = _questionnaireService.BuildQuestionnaire(item, false, false);
                            patientModel.NextAppointmentPatientQuestionnairesList.Add(questionnaire);
                        }

                        // Unassigned specialty questionnaires are built with the one-argument
                        // overload and then stamped with the consultation's id and date.
                        // IsCurrentDoctorMainDoctor is true only when this practitioner owns the
                        // consultation. Reading OnlineNutritionist.FullName requires that
                        // navigation to be loaded.
                        var questionnaires = _questionnaireService.GetUnassignedSpecialtyDoctorQuestionnaires(nextAppointment);

                        foreach (var item in questionnaires)
                        {
                            var questionnaire = _questionnaireService.BuildQuestionnaire(item);
                            questionnaire.ConsultationId = nextAppointment.Id;
                            questionnaire.ConsultationDate = CommonHelper.GetAppointmentDateAndHour(nextAppointment);
                            questionnaire.IsCurrentDoctorMainDoctor = nextAppointment.OnlineNutritionistId == onlineNutritionist.Id;
                            questionnaire.MainSpecialistName = nextAppointment.OnlineNutritionist.FullName;
                            patientModel.NextAppointmentUnassignedPatientQuestionnairesList.Add(questionnaire);
                        }
                    }

                    //for last consultation
                    if (lastAppointment != null)
                    {
                        // The last consultation's customer questionnaires are loaded with
                        // false/false flags instead of the null/true used for the next
                        // consultation, and use the same ordering.
                        var responseHeaders = _questionnaireService.GetQuestionnaireResponseHeadersByConsultationIdAndType(QuestionnaireTypes.CUST, lastAppointment.Id, false, false, customer.Id).OrderBy(x => x.IsEditable).ThenBy(x => x.UpdatedOnUtc).ThenBy(x => x.QuestionnaireHeader.QuestionnaireName).ToList();

                        foreach (var item in responseHeaders)
                        {
                            var questionnaire = _questionnaireService.BuildQuestionnaire(item, false, false);
                            patientModel.LastConsultationPatientQuestionnairesList.Add(questionnaire);
                        }
                    }
                }

                #region Medical Documents Template List For Current Nutritionist

                //get all its onlinenutritionisttopicids 
                var ownerTopicsIds = _onlineNutritionistService.GetOnlineNutritionistTopicIdsByNutritionistId(onlineNutritionist.Id);

                //get the active doctor questionnaires of this practitioner for its topics
                var doctorQuestionnaires = _questionnaireService.GetQuestionnairesByType(QuestionnaireTypes.D, true, null, onlineNutritionist.Id, ownerTopicsIds);

                //add them to the patient model
                foreach (var item in doctorQuestionnaires)
                {
                    // Each doctor questionnaire is exposed by id and by its localized name for the
                    // medical documents template list.
                    patientModel.MedicalDocumentsQuestionnaires.Add(new QuestionnaireHeaderModel()
                    {
                        QuestionnaireId = item.Id,
                        QuestionnaireName = item.GetLocalized(x => x.QuestionnaireName)
                    });
                }

                #endregion

                patientModel.CustomerName = customer.FullName;

                #region CONSULTATIONS
                if (lastAppointment != null)
                {
                    // The ?. yields a null date text when the last consultation has no
                    // DoctorAppointment. An empty reason is replaced by the "not provided"
                    // resource.
                    patientModel.PreviousConsultationWithThisPractitionerDate = lastAppointment.DoctorAppointment?.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    patientModel.PreviousConsultationWithThisPractitionerReason = !string.IsNullOrEmpty(lastAppointment.ConsultationReason)
                        ? lastAppointment.ConsultationReason
                        : _localizationService.GetResource("consultation.reason.notprovided");

                    if (lastAppointment.IsGroupConsultation)
                    {
                        // For group consultations, ", ", the group label, ": " and the patient
                        // names joined with ", " are appended to the date. This gives "date,
                        // <group label>: A, B".
                        var groupConsultationPatients = _doctorService.GetConsultationPatientsNames(lastAppointment, true, ", ");

                        patientModel.PreviousConsultationWithThisPractitionerDate += ", " + _localizationService.GetResource("customer.consultation.groupconsultation") + ": " + groupConsultationPatients;
                    }

                    if (lastAppointment.IsSpecialistsBoard)
                    {
                        // The specialists-board label is appended in parentheses after any group
                        // text, so both suffixes can appear together.
                        patientModel.PreviousConsultationWithThisPractitionerDate += " (" + _localizationService.GetResource("customer.consultation.specialistsboard") + ")";
                    }
                }
                else
                {
                    // Without a last consultation, a localized "none" text is shown and the reason
                    // becomes "-".
                    patientModel.PreviousConsultationWithThisPractitionerDate = _localizationService.GetResource("doctor.consultationroom.consultation.last.consultation.this.practitioner.none");
                    patientModel.PreviousConsultationWithThisPractitionerReason = "-";
                }

                if (nextAppointment != null)
                {
                    // Unlike the last-consultation branch, DoctorAppointment is read here without
                    // ?., so the next pending consultation is expected to carry its appointment.
                    patientModel.NextConsultationWithThisPractitionerDate = nextAppointment.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
                    patientModel.NextConsultationWithThisPractitionerReason = !string.IsNullOrEmpty(nextAppointment.ConsultationReason)
                        ? nextAppointment.ConsultationReason
                        : _localizationService.GetResource("consultation.reason.notprovided");

                    if (nextAppointment.IsGroupConsultation)
                    {
                        var groupConsultationPatients = _doctorService.GetConsultationPatientsNames(nextAppointment, true, ", ");

                        patientModel.NextConsultationWithThisPractitionerDate += ", " + _localizationService.GetResource("customer.consultation.groupconsultation") + ": " + groupConsultationPatients;
                    }

                    if (nextAppointment.IsSpecialistsBoard)
                    {
                        patientModel.NextConsultationWithThisPractitionerDate += " (" + _localizationService.GetResource("customer.consultation.specialistsboard") + ")";
                    }
                }
                else
                {
                    patientModel.NextConsultationWithThisPractitionerDate = _localizationService.GetResource("consultation.future.appointment.none");
                    patientModel.NextConsultationWithThisPractitionerReason = "-";
                }

                // These flags mirror the null checks above, letting the view branch without
                // parsing the display strings.
                patientModel.HasPreviousConsultationWithThisPractitioner = lastAppointment != null;
                patientModel.HasNextConsultationWithThisPractitioner = nextAppointment != null;
                #endregion

                // The link is the fixed calendar path plus the practitioner id, for example id 15
                // gives "/onlinedoctorprofilecalendar/15".
                patientModel.CalendarLink = "/onlinedoctorprofilecalendar/" + onlineNutritionist.Id.ToString();
                patientModel.OnlineNutritionistId = onlineNutritionist.Id;

                #region can send file and share patient logic

                // The tooltip is only set when sending is disabled. With topDays of 7, the
                // NoConsultationsHistory resource is formatted with 7. With topDays of 1 or less,
                // the separate last-day resource is used unformatted.
                if (!patientModel.CanSendMedicalDocuments)
                {
                    ViewBag.MedicalDocumentsDisabledTooltip = topDays > 1 ? String.Format(_localizationService.GetResource("Generate.MedicalDocuments.NoConsultationsHistory"), topDays) : _localizationService.GetResource("Generate.MedicalDocuments.NoConsultationsHistory.LastDay");
                }

                // This repeats the nextConsultations query, so it equals nextConsultations.Any().
                var futurePendingConsultation = _doctorService.GetFuturePendingConsultationsByCustomerId(customer.Id, onlineNutritionist.Id, 0).Any();

                // Called with the same statuses and the same settings value as topDays, so it
                // matches CanSendMedicalDocuments.
                var hasRecentConsultation = _doctorService.GetAllConsultationsByDoctorIdAndCustomerId(customer.Id, onlineNutritionist.Id, statusIdList, _onlinePractitionerSettings.ConsultationsDaysDifferenceMedicalDocuments, null).Any();
                // Read by key with false as the fallback. When false, DisplaySharePatientButton
                // keeps the model's default.
                bool allowSharePatient = _settingService.GetSettingByKey("onlinepractitionersettings.AllowSharePatient", false);

                if (allowSharePatient)
                {
                    patientModel.DisplaySharePatientButton = futurePendingConsultation || hasRecentConsultation;
                }

                patientModel.DisplaySendFileButton = _onlinePractitionerSettings.DisplaySendFileButton;
                // Sending files and adding vital parameters share the share-button condition: an
                // upcoming pending consultation or one within the topDays window.
                patientModel.SendFileButtonEnabled = futurePendingConsultation || hasRecentConsultation;
                patientModel.AllowAddingNewVitalParameter = futurePendingConsultation || hasRecentConsultation;
                #endregion

                #region patient history

                // The history covers Completed and Paid consultations of the customer. No
                // practitioner filter is passed, so other practitioners' consultations are
                // included and later split into own and other counts.
                var consultationsHistory = _doctorService.GetConsultationsByCustomerId(customer.Id, new List<ConsultationStatus> { ConsultationStatus.Completed, ConsultationStatus.Paid });

                if (consultationsHistory.Count > 0)
                {
                    foreach (var item in consultationsHistory)
                    {
                        // Each history entry gets its own row model, filled by
                        // PreparePatientConsultationModel.
                        PatientConsultationModel patientConsultationModel = new PatientConsultationModel();
                        // The patient's id is passed so each row can be prepared from this patient's
                        // point of view.
                        PreparePatientConsultationModel(item, patientConsultationModel, onlineNutritionist, customer.Id);

                        patientModel.PatientHistory.Consultations.Add(patientConsultationModel);
                    }

                    // The face-to-face session type is resolved by the enum's name. If no such
                    // record exists, the ?.Id comparisons below see null, so any mapping or
                    // consultation counts as non-face-to-face.
                    var consultationTypeName = ConsultationType.FaceToFace.ToString();
                    var faceToFaceConsultationTypeFromDb = _onlineNutritionistService.GetOnlineNutritionistSessionTypeByName(consultationTypeName);

                    // The chat column is shown when the practitioner offers any session type other
                    // than face-to-face. Failing that, it is shown when any past consultation was
                    // of another type.
                    var displayChatMessagesColumn = onlineNutritionist.OnlineNutritionistSessionMappings.Any(x => x.OnlineNutritionistSessionTypeId != faceToFaceConsultationTypeFromDb?.Id);

                    if (!displayChatMessagesColumn)
                    {
                        displayChatMessagesColumn = consultationsHistory.Any(x => x.ConsultationType != faceToFaceConsultationTypeFromDb?.Id);
                    }

                    patientModel.PatientHistory.DisplayChatMessagesColumn = displayChatMessagesColumn;
                    // The location column requires both a face-to-face session mapping, matched by
                    // type name, and at least one location mapping for the practitioner.
                    patientModel.PatientHistory.DisplayLocationColumn = onlineNutritionist.OnlineNutritionistSessionMappings.Any(x => x.OnlineNutritionistSessionType.Name == ConsultationType.FaceToFace.ToString()) && onlineNutritionist.OnlineNutritionistLocationMapping.Any();
                    // A consultation is "own" when this practitioner owns it or is listed as a
                    // participant. The other count is the exact complement, so the two always sum
                    // to the history count.
                    patientModel.PatientHistory.OwnConsultationsCount = consultationsHistory.Count(x => x.OnlineNutritionistId == onlineNutritionist.Id || x.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == onlineNutritionist.Id));
                    patientModel.PatientHistory.OtherConsultationsCount = consultationsHistory.Count(x => x.OnlineNutritionistId != onlineNutritionist.Id && !x.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == onlineNutritionist.Id));
                }

                // These two are set even when the history is empty, so the table is always
                // displayed and carries the customer id.
                patientModel.PatientHistory.CustomerId = customer.Id;
                patientModel.PatientHistory.DisplayConsHistoryTable = true;
                #endregion

                #region medical report status

                patientModel.ShowMedicalReportStatus = _questionnaireService.MedicalReportActivated();

                #endregion

                #region LAST CONSULTATION WITH OTHER PRACTITIONER
                // Takes the first history entry, in the order the history query returns, whose
                // owner is not this practitioner. Participation is ignored here, unlike in the
                // counts above.
                var lastConsultationWithAnotherPractitioner = consultationsHistory.Count > 0 ? consultationsHistory.FirstOrDefault(x => x.OnlineNutritionistId != patientModel.OnlineNutritionistId) : null;

                var previousConsultationWithAnotherPractitioner = _localizationService.GetResource("doctor.consultationroom.consultation.last.consultation.other.practitioner.none");
                if (lastConsultationWithAnotherPractitioner != null)
                {
                    // The text is the date, the lower-cased topic name and the practitioner's full
                    // name, separated by ", ". The whole navigation chain to the topic must be
                    // loaded.
                    previousConsultationWithAnotherPractitioner = lastConsultationWithAnotherPractitioner.DoctorAppointment.AppointmentDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + ", " +
                        lastConsultationWithAnotherPractitioner.ChosenDoctorConsultationType.OnlineNutritionistTopicMapping.OnlineNutritionistTopic.Name.ToLower() + ", " + lastConsultationWithAnotherPractitioner.OnlineNutritionist.FullName;

                    if (lastConsultationWithAnotherPractitioner.IsGroupConsultation)
                    {
                        var groupConsultationPatients = _doctorService.GetConsultationPatientsNames(lastConsultationWithAnotherPractitioner, true, ", ");

                        previousConsultationWithAnotherPractitioner += ", " + _localizationService.GetResource("customer.consultation.groupconsultation") + ": " + groupConsultationPatients;
                    }
                }

                patientModel.PreviousConsultationWithOtherPractitioner = previousConsultationWithAnotherPractitioner;
                #endregion

                #region PATIENT UNFINISHED REPORTS

                // Get all consultation ids of this patient so the reports can be filtered
                var allCustomerConsultationsIds = _doctorService.GetFinishedConsultationsIdsForCustomer(customer.Id, null, onlineNutritionist.Id);

                // Unfinished medical reports (type MR) are searched over the finished consultation
                // ids fetched with a null interval, with topDays passed to the questionnaire
                // query.
                patientModel.UnfinishedMedicalReports = _questionnaireService
                    .GetUnfinishedQuestionnairesByConsultationIdsAndType(allCustomerConsultationsIds, QuestionnaireTypes.MR, topDays);

                patientModel.HasUnfinishedMedicalReports = patientModel.UnfinishedMedicalReports.Any();

                // For medical documents, topDays is applied when collecting the finished
                // consultation ids instead.
                var consultationIdsForUnfinishedDocs = _doctorService.GetFinishedConsultationsIdsForCustomer(customer.Id,
                    topDays, onlineNutritionist.Id);

                patientModel.HasUnfinishedMedicalDocuments = _questionnaireService.HasUnfinishedMedicalDocuments(consultationIdsForUnfinishedDocs, true);

                #endregion

                #region GET PATIENT RECOMMENDATIONS
                // Recommendations are fetched in one call for all history consultations. Each one
                // is mapped by PreparePacientRecommendationModel.
                if (consultationsHistory.Count > 0)
                {
                    var consultationIds = consultationsHistory.Select(x => x.Id).ToList();
                    var recommendationsByConsultationIds = _doctorService.GetConsultationRecommendationsByIds(consultationIds.ToArray());

                    if (recommendationsByConsultationIds.Count > 0)
                    {
                        foreach (var recommendationByConsultationId in recommendationsByConsultationIds)
                        {
                            PatientConsultatationRecommendationModel patientRecommendationModel = new PatientConsultatationRecommendationModel();
                            PreparePacientRecommendationModel(patientRecommendationModel, recommendationByConsultationId);
                            patientModel.PatientRecommendations.Add(patientRecommendationModel);
                        }
                    }
                }
                #endregion

                #region GET PATIENT CUSTOM VITAL PARAMETERS

                // Custom parameters, standard parameters and today's values are all skipped for a
                // represented patient.
                if (!patientModel.IsRepresentedPatient)
                {
                    var customParameters = _customVitalParameterService.GetCustomParametersByCustomerId(patientModel.Id);

                    foreach (var parameter in customParameters)
                    {
                        // Entries are queried with the parameter's own CustomerId, which belongs
                        // to the same patient since the parameters were loaded by patientModel.Id.
                        var entries = _vitalParameterEntryService.GetCustomerEntriesForCustomParameterByDateInterval(parameter.CustomerId, parameter.Id);

                        var entriesModels = new List<CustomerVitalParameterEntryModel>();

                        foreach (var entry in entries)
                        {
                            var entryModel = new CustomerVitalParameterEntryModel
                            {
                                CreatedAt = _dateTimeHelper.ConvertToUserTime(entry.CreatedOnUtc, DateTimeKind.Utc),
                                Details = entry.Details,
                                MeasuredAt = _dateTimeHelper.ConvertToUserTime(entry.MeasuredOnUtc, DateTimeKind.Utc),
                                Normal = entry.Normal,
                                Value = entry.Value,
                                VitalParamName = entry.GetVitalParameterName(),
                            };

                            // The file name comes from the download fetched by id, which must
                            // exist. The guid is read from the entry's Download navigation and
                            // becomes null when that is not loaded.
                            if (entry.DownloadId.HasValue)
                            {
                                var download = _downloadService.GetDownloadById((int)entry.DownloadId);

                                entryModel.FileName = download.Filename;
                                entryModel.DownloadGuid = entry.Download?.DownloadGuid;
                            }

                            entriesModels.Add(entryModel);
                        }

                        // An empty ReferenceInterval is shown as "-". Days is translated for
                        // display while DaysEN keeps the raw value, and LastEditedBy must be
                        // loaded. Entries are sorted newest first by their user-time CreatedAt.
                        patientModel.PatientCustomVitalParameters.Add(new VitalParametersCustomCustomerMapModel()
                        {
                            ParameterId = parameter.Id,
                            CustomerId = parameter.CustomerId,
                            Name = parameter.Name,
                            MeasureUnit = parameter.MeasureUnit,
                            IntervalMin = parameter.IntervalMin,
                            IntervalMax = parameter.IntervalMax,
                            ReferenceInterval = string.IsNullOrEmpty(parameter.ReferenceInterval) ? "-" : parameter.ReferenceInterval,
                            Description = parameter.Description,
                            PerDay = parameter.PerDay,
                            PerDayTime = _vitalParametersService.ConvertPerDayTimeToUserTime(parameter.PerDayTime),
                            Days = CommonHelper.TranslateDays(parameter.Days),
                            DaysEN = parameter.Days,
                            State = parameter.State,
                            StartMeasurement = parameter.StartMeasurement,
                            EndMeasurement = parameter.EndMeasurement,
                            ValueType = (VitalParameterValueType)parameter.ValueType,
                            CreatedById = parameter.CreatedById,
                            LastEditedAt = parameter.LastEditedAt,
                            LastEditedByName = parameter.LastEditedBy.FullName,
                            ParameterEntries = entriesModels.OrderByDescending(x => x.CreatedAt).ToList()
                        });
                    }

                    #endregion

                    #region STANDARD PARAMETERS
                    // Standard parameters get placeholder values for PerDayTime, Days and DaysEN,
                    // and are always active. Their entries compute Normal with IsValueNormal
                    // instead of reading the stored flag, and carry no MeasuredAt or file.
                    var standardParams = _standardVitalParametersService.GetActiveStandardParams();

                    foreach (var standardParam in standardParams)
                    {
                        var standardParamModel = new VitalParametersStandardCustomerMapModel
                        {
                            ParameterId = standardParam.Id,
                            CustomerId = patientModel.Id,
                            Name = standardParam.GetLocalized(x => x.Name),
                            MeasureUnit = standardParam.GetLocalized(x => x.MeasureUnit),
                            Description = standardParam.GetLocalized(x => x.Description),
                            IntervalMin = standardParam.IntervalMin,
                            IntervalMax = standardParam.IntervalMax,
                            PerDayTime = "",
                            Days = "-",
                            DaysEN = "-",
                            State = true
                        };


                        var entries = _vitalParameterEntryService.GetCustomerEntriesForStandardParameterByDateInterval(patientModel.Id, standardParam.Id);
                        var entriesModels = new List<CustomerVitalParameterEntryModel>();

                        foreach (var entry in entries)
                        {
                            var entryModel = new CustomerVitalParameterEntryModel()
                            {
                                CreatedAt = _dateTimeHelper.ConvertToUserTime(entry.CreatedOnUtc, DateTimeKind.Utc),
                                Details = entry.Details,
                                Value = entry.Value,
                                VitalParamName = entry.GetVitalParameterName(),
                                Normal = entry.IsValueNormal(),
                            };
                            entriesModels.Add(entryModel);
                        }
                        standardParamModel.ParameterEntries = entriesModels.OrderByDescending(x => x.CreatedAt).ToList();

                        patientModel.PatientStandardVitalParameters.Add(standardParamModel);
                    }

                    #endregion

                    #region TODAY'S VALUES
                    // DateTime.Today is the server's local date, not the user's time zone. Entries
                    // are mapped like the custom ones, including the attached file name.
                    var vitalParameterEntries = _vitalParameterEntryService.GetCustomerVitalParameterEntriesByCustomerIdAndDate(patientModel.Id, DateTime.Today);

                    foreach (var vitalParameterEntry in vitalParameterEntries)
                    {
                        var vitalParameterEntryModel = new CustomerVitalParameterEntryModel()
                        {
                            CreatedAt = _dateTimeHelper.ConvertToUserTime(vitalParameterEntry.CreatedOnUtc, DateTimeKind.Utc),
                            Details = vitalParameterEntry.Details,
                            MeasuredAt = _dateTimeHelper.ConvertToUserTime(vitalParameterEntry.MeasuredOnUtc, DateTimeKind.Utc),
                            Normal = vitalParameterEntry.Normal,
                            Value = vitalParameterEntry.Value,
                            VitalParamName = vitalParameterEntry.GetVitalParameterName(),
                        };

                        if (vitalParameterEntry.DownloadId.HasValue)
                        {
                            var download = _downloadService.GetDownloadById((int)vitalParameterEntry.DownloadId);

                            vitalParameterEntryModel.FileName = download.Filename;
                            vitalParameterEntryModel.DownloadGuid = vitalParameterEntry.Download?.DownloadGuid;
                        }

                        patientModel.TodaysValues.Add(vitalParameterEntryModel);
                    }
                    #endregion
                }
            }
        }
    }
}
