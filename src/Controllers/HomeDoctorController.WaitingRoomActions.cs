/*
 * Serves the doctor's waiting-room screens with JSON and partial-view actions: name lookups for
 * autocomplete, the mobile menu switch, sending a consultation file, deleting a download,
 * messaging patients, listing and hiding patient messages, and cancelling a consultation that is
 * still to be confirmed. Several actions first load the current customer's online nutritionist
 * record and check it against the consultation's owner or participant list, then reply with an
 * anonymous object of result and message. File sending stores a ConsultationUploadedFile before
 * SendConsultationFileNotification runs, so each inbox message can be linked to that file's Id.
 * Messages and files go out to the consultation's customer and, for group consultations, to every
 * participant, each in the language stored on that recipient with the default admin language as
 * fallback.
 */
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Framework;
using Nop.Web.Models.Message;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;


namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        /// <summary>
        /// Autocomplete source for doctors: each match becomes an Id taken from CustomerId, not the
        /// nutritionist record's Id, and a Value holding FullName; GET is allowed so the widget can
        /// call it directly.
        /// </summary>
        public ActionResult GetAllDoctorsByName(string term)
        {
            return Json(_onlineNutritionistService.GetAllDoctorsByName(term).Select(x => new
            {
                Id = x.CustomerId,
                Value = x.FullName,
            }), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same shape as the doctor lookup, but Id here is the customer's own Id.
        /// </summary>
        public ActionResult GetAllCustomersByName(string term)
        {
            return Json(_customerService.GetAllCustomersByName(term).Select(x => new
            {
                Id = x.Id,
                Value = x.FullName,
            }), JsonRequestBehavior.AllowGet);
        }

        public ActionResult DoctorMobileMenu()
        {
            bool showDoctorMenu = false;
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            // The null-conditional comparison treats a customer with no nutritionist record the
            // same as an inactive one, so the menu flag stays false for both.
            if (doctorDetails?.Active == true)
            {
                showDoctorMenu = true;
            }

            // The bool itself is the partial view's model.
            return PartialView(showDoctorMenu);
        }

        [HttpPost]
        [AuthorizeAttribute]
        public ActionResult SendConsultationFile(int toUserId, int consultationId, string fileTitle, string fileMessage, int downloadId)
        {
            // Unregistered callers get a redirect instead of JSON; every later rejection answers
            // with result false, a generic "Error" for permission failures and a localized text
            // for input problems.
            if (!_workContext.CurrentCustomer.IsRegistered())
                return RedirectToAction("Index");
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorDetails == null || !doctorDetails.Active)
                return Json(new { result = false, message = "Error" });

            var customer = _customerService.GetCustomerById(toUserId);
            if (customer == null)
                return Json(new { result = false, message = "Error" });

            var consultationById = _doctorService.GetConsultationById(consultationId);
            // && binds tighter than ||, so this rejects a missing consultation, or a doctor who is
            // neither its owner nor listed as a nutritionist participant.
            if (consultationById == null || consultationById.OnlineNutritionistId != doctorDetails.Id && !consultationById.ConsultationParticipants.Any(x => x.OnlineNutritionistId == doctorDetails.Id))
                return Json(new { result = false, message = "Error" });

            if (string.IsNullOrWhiteSpace(fileTitle))
            {
                return Json(new { result = false, message = _localizationService.GetResource("WaitingRoom.Modal.SendFile.FileTitle.Required") });
            }

            fileTitle = fileTitle.Trim();

            // The forbidden-character setting is one space-separated string; each piece is trimmed
            // and the title is rejected if it contains any of them.
            if (CustomerConstants.FileTitleForbiddenCharacters.Split(' ').Any(x => fileTitle.Contains(x.Trim())))
            {
                return Json(new
                {
                    result = false,
                    message = string.Format(_localizationService.GetResource("UploadedFiles.Restrictions.SpecialCharacters"), CustomerConstants.FileTitleForbiddenCharacters)
                });
            }

            // Limits are checked on the trimmed title: 100 characters for the title, 1000 for the
            // optional message; a null message passes.
            if (fileTitle.Length > 100 || (fileMessage != null && fileMessage.Length > 1000))
            {
                return Json(new { result = false, message = _localizationService.GetResource("common.text.maxlength.exceeded") });
            }

            var download = _downloadService.GetDownloadById(downloadId);
            if (download == null)
            {
                return Json(new { result = false, message = _localizationService.GetResource("WaitingRoom.Modal.SendFile.File.Required") });
            }

            // The stored title is the trimmed title followed directly by download.Extension with
            // nothing added between them, and the uploader is recorded as the current customer.
            var consultationUploadedFile = new ConsultationUploadedFile
            {
                ConsultationId = consultationId,
                DownloadId = download.Id,
                Title = fileTitle + download.Extension,
                CustomerId = _workContext.CurrentCustomer.Id,
                CreatedOnUtc = DateTime.UtcNow,
            };
            // Insert happens before any notification because consultationUploadedFile.Id is read
            // afterwards and passed on to link each inbox message to this file.
            _doctorService.InsertConsultationFile(consultationUploadedFile);


            // The recipient's language comes from a per-store customer attribute; when none is
            // stored, DefaultAdminLanguageId is used.
            var languageId = consultationById.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;

            // With no message the suffix is empty; otherwise it is a comma, the localized label in
            // the recipient's language, a colon, an HTML line break and the message text, which
            // the email and non-group notification append.
            var fileMessageString = string.IsNullOrWhiteSpace(fileMessage) ? "" :
                                    $", {_localizationService.GetResource("doctor.file.consultation.message", languageId, true, "", false)}: <br /> {fileMessage}";

            _workflowMessageService.SendCustomerNewFileEmail(consultationById, consultationById.Customer, fileMessageString, languageId);
            // The email always gets the prefixed suffix, while a group consultation's inbox
            // notification gets the bare message, since the group body template takes the message
            // as its own argument.
            SendConsultationFileNotification(consultationById.Customer, consultationById, consultationUploadedFile.Id, consultationById.IsGroupConsultation ? fileMessage : fileMessageString, languageId);
            if (consultationById.IsGroupConsultation)
            {
                foreach (var participantCustomer in consultationById.ConsultationParticipants.Select(x => x.Customer))
                {
                    // languageId and the suffix are rebuilt for each participant so every email
                    // and inbox message uses that participant's language; every participant entry
                    // is included, including ones that carry an OnlineNutritionistId.
                    languageId = participantCustomer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;

                    fileMessageString = string.IsNullOrWhiteSpace(fileMessage) ? "" :
                                        $", {_localizationService.GetResource("doctor.file.consultation.message", languageId, true, "", false)}: <br /> {fileMessage}";

                    _workflowMessageService.SendCustomerNewFileEmail(consultationById, participantCustomer, fileMessageString, languageId);
                    // Inside this branch the consultation is always a group one, so the bare
                    // fileMessage is what gets passed.
                    SendConsultationFileNotification(participantCustomer, consultationById, consultationUploadedFile.Id, consultationById.IsGroupConsultation ? fileMessage : fileMessageString, languageId);
                }
            }

            // The activity entry records the download Id against the uploading customer.
            _customerActivityService.InsertActivity("Document.Uploaded",
                                                    _localizationService.GetResource("ActivityLog.Document.Uploaded"), download.Id, _workContext.CurrentCustomer.Id);
            return Json(new { result = true, message = "Succes" });
        }

        /// <summary>
        /// NonAction keeps MVC from routing to this helper. It writes one public inbox message from
        /// the current customer to the given customer, localized in languageId, with the subject
        /// built from the nutritionist's name. The group body template takes name, consultation Id,
        /// appointment date as dd/MM/yyyy in invariant culture, consultation type title and
        /// message; the single template omits the type title.
        /// </summary>
        [NonAction]
        protected void SendConsultationFileNotification(Customer customer, Consultation consultation, int consFileId, string fileMessageString, int languageId)
        {
            MessageInbox messageInbox = new MessageInbox
            {
                CreatedOnUtc = DateTime.UtcNow,
                MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.PublicMessages.ToString())?.Id,
                MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Messages.ToString())?.Id,
                FromUserId = _workContext.CurrentCustomer.Id,
                ToUserId = customer.Id,
                ConsultationId = consultation.Id,
                Subject = string.Format(_localizationService.GetResource("OnlineNutritionist.CustomerNewFile.Subject", languageId, true, "", false), consultation.OnlineNutritionist.FullName),
                Body = consultation.IsGroupConsultation ? string.Format(_localizationService.GetResource("OnlineNutritionist.CustomerNewFile.Body.GroupConsultation", languageId, true, "", false), consultation.OnlineNutritionist.FullName, consultation.Id,
                    consultation.GetAppointmentDateAndHour()?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), consultation.ChosenDoctorConsultationType.Title, fileMessageString) :
                string.Format(_localizationService.GetResource("OnlineNutritionist.CustomerNewFile.Body", languageId, true, "", false), consultation.OnlineNutritionist.FullName, consultation.Id,
                    consultation.GetAppointmentDateAndHour()?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), fileMessageString),
            };


            // The message must be stored before the notification refresh and the link row, because
            // messageInbox.Id is read on the link below.
            _messageInboxService.InsertMessage(messageInbox);

            // Refreshes the recipient's notification count for the Messages category type,
            // addressed by the customer's Guid string.
            _notificationsHubService.UpdateCustomerNotificationsByType(customer.CustomerGuid.ToString(), customer.Id, messageInbox.MessageInboxCategoryTypeId);


            // This row ties the uploaded file to the inbox message just created, one row per
            // recipient.
            _customerService.InsertConsultationUploadedFileXMessageInbox(new ConsultationUploadedFileXMessageInbox
            {
                ConsultationUploadedFileId = consFileId,
                MessageInboxId = messageInbox.Id
            });
        }

        /// <summary>
        /// Deletes only when the download exists and the caller has an active nutritionist record;
        /// any other case answers result false with "Error".
        /// </summary>
        [HttpPost]
        [AuthorizeAttribute]
        public ActionResult DeleteDownload(int downloadId)
        {
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            var download = _downloadService.GetDownloadById(downloadId);
            if (download != null && doctorDetails?.Active == true)
            {
                _downloadService.DeleteDownload(download);

                return Json(new
                {
                    result = true,
                    message = "Succes",
                });
            }
            return Json(new
            {
                result = false,
                message = "Error",
            });
        }

        /// <summary>
        /// Only the consultation's main nutritionist may send; a doctor who is only a participant
        /// gets a permission message naming the owning nutritionist.
        /// </summary>
        [HttpPost]
        [AuthorizeAttribute]
        public ActionResult SendMessageToCustomer(int toCustomerId, string title, string body, int consultationId)
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Json(new { result = false, message = "Error" });

            var consult = _doctorService.GetConsultationById(consultationId);

            if (consult == null)
            {
                return Json(new { result = false, message = "Error" });
            }

            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorDetails == null || consult.OnlineNutritionistId != doctorDetails.Id)
            {
                return Json(new { result = false, message = string.Format(_localizationService.GetResource("WaitingRoom.SecondarySpecialist.SendMessage.PermissionError"), consult.OnlineNutritionist.FullName) });
            }

            // Whitespace-only title or body counts as missing; then title is capped at 300
            // characters and body at 1000.
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(body))
            {
                return Json(new { result = false, message = _localizationService.GetResource("WaitingRoom.SendMessage.AllFieldsRequired") });
            }

            if (title.Length > 300 || body.Length > 1000)
            {
                return Json(new { result = false, message = _localizationService.GetResource("common.text.maxlength.exceeded") });
            }

            var receiverCustomer = _customerService.GetCustomerById(toCustomerId);
            // The subject and body are localized once, in the receiver's language, and that same
            // text goes to every inbox copy below.
            var languageId = receiverCustomer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;

            // The date uses the server's current culture with dots; the time is the earliest
            // interval's StartHour, so intervals starting at 10:00 and 09:30 give "09:30" through
            // the hh\:mm format.
            var appointmentDate = consult.DoctorAppointment.AppointmentDate.ToString("dd.MM.yyyy");
            TimeSpan startHour = consult.DoctorAppointment.AppointmentIntervals.OrderBy(c => c.StartHour).Take(1).First().StartHour;

            var subject = string.Format(_localizationService.GetResource("MessageFromWaitingRoom.Subject", languageId, true, "", false), consult.Id,
                appointmentDate, startHour.ToString(@"hh\:mm"));
            var messageBody = string.Format(_localizationService.GetResource(consult.IsGroupConsultation ? "MessageFromWaitingRoom.Body.GroupConsultation" : "MessageFromWaitingRoom.Body", languageId, true, "", false), title, body);

            // Inbox receivers are the participants without an OnlineNutritionistId plus
            // toCustomerId; if toCustomerId is also such a participant, that customer gets two
            // inbox messages.
            List<int> receiverIds = consult.ConsultationParticipants.Where(x => x.OnlineNutritionistId is null).Select(x => x.CustomerId).ToList();
            receiverIds.Add(toCustomerId);
            foreach (var receiverId in receiverIds)
            {
                MessageInbox messageInbox = new MessageInbox
                {
                    FromUserId = _workContext.CurrentCustomer.Id,
                    ToUserId = receiverId,
                    ConsultationId = consultationId,
                    Subject = subject,
                    Body = messageBody,
                    CreatedOnUtc = DateTime.UtcNow,
                    DeletedByReceiver = false,
                    DeletedBySender = false,
                    MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.PublicMessages.ToString())?.Id,
                    MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Messages.ToString())?.Id,
                };
                _messageInboxService.InsertMessage(messageInbox);
            }

            // Emails go out only when the consultation has a customer: the email goes to
            // consult.Customer in their language, while the notification refresh targets
            // receiverCustomer, the one named by toCustomerId.
            if (consult.Customer != null)
            {
                languageId = consult.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;
                _workflowMessageService.SendCustomerMessageFromDoctor(consult, consult.Customer, title, body, languageId);

                _notificationsHubService.UpdateCustomerNotificationsByType(receiverCustomer.CustomerGuid.ToString(), receiverCustomer.Id,
                    _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Messages.ToString())?.Id);

                // For group consultations every participant entry, including nutritionist
                // participants, gets the email and a notification refresh, each in that
                // participant's own language.
                if (consult.IsGroupConsultation)
                {
                    foreach (var participant in consult.ConsultationParticipants)
                    {
                        languageId = participant.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id) ?? _localizationSettings.DefaultAdminLanguageId;
                        _workflowMessageService.SendCustomerMessageFromDoctor(consult, participant.Customer, title, body, languageId);
                        _notificationsHubService.UpdateCustomerNotificationsByType(participant.Customer.CustomerGuid.ToString(), participant.Customer.Id,
                            _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Messages.ToString())?.Id);
                    }
                }
            }


            return Json(new
            {
                result = true,
                message = "Succes",
            });
        }

        /// <summary>
        /// Renders the patient-message list to an HTML string so the waiting room can swap it in
        /// through an AJAX response.
        /// </summary>
        [HttpPost]
        [AuthorizeAttribute]
        public ActionResult GetPatientMessages(int customerId)
        {
            var patientMessages = PreparePatientMessages(customerId);
            return Json(new
            {
                result = true,
                data = RenderPartialViewToString("_PatientMessages", patientMessages),
            });
        }

        /// <summary>
        /// Only the message's receiver may hide it; hiding also marks it read, and the reply is the
        /// refreshed list for doctorCustomerId rather than a plain success flag.
        /// </summary>
        [HttpPost]
        [AuthorizeAttribute]
        public ActionResult RemovePatientMessageFromWaitingRoom(int idMessage, int doctorCustomerId)
        {
            var message = _messageInboxService.GetMessageById(idMessage);
            if(message != null && message.ToUserId == _workContext.CurrentCustomer.Id)
            {
                message.ShowInWaitingRoom = false;
                message.ReadByReceiver = true;
                _messageInboxService.UpdateMessage(message);
                return GetPatientMessages(doctorCustomerId);
            }
            return Json(new { result = false });
        }

        /// <summary>
        /// Cancellation is allowed only for an active nutritionist who owns or participates in the
        /// consultation, and only while it is still ToBeConfirmed; each failed check returns its
        /// own localized reason.
        /// </summary>
        [HttpPost]
        [AuthorizeAttribute]
        public async Task<ActionResult> CancelConsultationFromWaitingRoom(int consultationId, string body)
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return Json(new { result = false, message = _localizationService.GetResource("Nutritionist.WaitingRoom.CancelConsultationReason.RegisteredError") });

            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorDetails == null || !doctorDetails.Active)
                return Json(new { result = false, message = _localizationService.GetResource("Nutritionist.WaitingRoom.CancelConsultationReason.InvalidPractitioner") });

            var consultationById = _doctorService.GetConsultationById(consultationId);
            if (consultationById == null)
                return Json(new { result = false, message = _localizationService.GetResource("Nutritionist.WaitingRoom.CancelConsultationReason.NotFoundConsultation") });

            // Grouping follows C# precedence: permission fails if the doctor is neither owner nor
            // nutritionist participant, or if the status is anything but ToBeConfirmed.
            if (consultationById.OnlineNutritionistId != doctorDetails.Id && !consultationById.ConsultationParticipants.Any(x => x.OnlineNutritionistId == doctorDetails.Id)
                || consultationById.ConsultationStatus != (int)ConsultationStatus.ToBeConfirmed)
                return Json(new { result = false, message = _localizationService.GetResource("Nutritionist.WaitingRoom.CancelConsultationReason.PermissionError") });

            // Null or empty is rejected first, then length over 1000, so a body of spaces only
            // reaches the whitespace check and gets its own message.
            if (string.IsNullOrEmpty(body))
                return Json(new { result = false, message = _localizationService.GetResource("Nutritionist.WaitingRoom.CancelConsultationReason.EmptyError") });

            if (body.Length > 1000)
            {
                return Json(new { result = false, message = _localizationService.GetResource("common.text.maxlength.exceeded") });
            }

            if (string.IsNullOrWhiteSpace(body))
            {
                return Json(new { result = false, message = _localizationService.GetResource("WaitingRoom.SendMessage.Only.Whitespace.error") });
            }

            // The availability provider is picked by the store's SpecialistAvailabilitiesSystem
            // setting.
            var availabilitiesProvider = Nop.Services.DoctorAvailabilities.AvailabilitiesProviderFactory.GetAvailabilitiesProvider(_storeInformationSettings.SpecialistAvailabilitiesSystem);

            // The appointment's booked intervals are released through the provider, with the body
            // passed as the reason, before anything is changed locally.
            var eventCancelled = Executor.Execute(() => availabilitiesProvider.CancelConsultationFreeIntervals(consultationById.DoctorAppointment.Id, body));

            // CancelConsultation runs only when the provider reports success; a false result
            // leaves the consultation untouched and returns the calendar error text.
            if (eventCancelled)
            {
                return CancelConsultation(consultationById, doctorDetails, body);
            }
            else
            {
                return Json(new { result = false, message = _localizationService.GetResource("API.CancelEvent.Error") });
            }

        }
    }
}
