/*
 * Serves a consultation room over AJAX: it lists and serves a consultation's files, stores uploads
 * as downloads, emails a generated PDF to a patient, and creates, edits, deletes and searches
 * consultation notes. Most actions first map the signed-in customer to a practitioner record with
 * GetOnlineNutritionistByCustomerId. They then check that this practitioner leads or joins the
 * consultation before reading or writing. Note changes also require that the caller wrote the note
 * and that an unfinished medical questionnaire exists for the consultation. Results go back as
 * JSON, often with a partial view rendered to an HTML string.
 */
using Doctor.Models;
using CalteVel.Doctor.Model;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Questionnaire;
using Nop.Web.Controllers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using Nop.Core.Domain.Messages;
using Nop.Services.Common;

namespace Doctor.Controllers
{
    public partial class RoomController : BasePublicController
    {
        [HttpPost]
        public ActionResult RenderUploadedFiles(int consultationId)
        {
            // The consultation and the caller's practitioner id are both looked up before the
            // membership check; a caller with no practitioner record gets a null id, which
            // DoctorIsPartOfTheConsultation rejects.
            var consultation = _doctorService.GetConsultationById(consultationId);
            var currentDoctorId = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id)?.Id;
            if (consultation == null || !DoctorIsPartOfTheConsultation(consultation, currentDoctorId))
            {
                // A missing consultation or a non-member caller gets a JSON object with no html,
                // so no file data leaves this action.
                return Json(new
                {
                    error = false,
                });
            }
            var files = new List<UploadedFileModel>();
            if (consultation.ConsultationFiles.Count > 0)
            {
                foreach (var file in consultation.ConsultationFiles)
                {
                    // DownloadGuid is null when the file has no Download row. The upload time is
                    // converted to the user's time zone and formatted with the invariant culture,
                    // so the output always uses slashes, as in "05/03/… 14:30".
                    files.Add(new UploadedFileModel
                    {
                        CustomerId = file.CustomerId,
                        DownloadGuid = file.Download?.DownloadGuid,
                        Title = file.Title,
                        UploadedOn = _dateTimeHelper.ConvertToUserTime(file.CreatedOnUtc, DateTimeKind.Utc).ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture),
                        UploadedBy = file.Customer.FullName
                    });
                }
            }
            return Json(new
            {
                error = true,
                html = RenderPartialViewToString("../Patients/_UploadedCustomerFiles", files)
            });
        }

        /// <summary>
        /// Serves a stored download by its numeric id, but only to a practitioner who has a
        /// consultation that links a file to that download id.
        /// </summary>
        public ActionResult GetUploadedFile(int id)
        {
            var file = _downloadService.GetDownloadById(id);
            var currentDoctorId = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id)?.Id;
            // The check scans the caller's consultations for a ConsultationFiles entry whose
            // DownloadId equals id. An existing download that is not attached to any of them gets
            // the same "not available" text as a missing one.
            if (file == null || !currentDoctorId.HasValue
                || !_doctorService.GetConsultationsByOnlineNutritionistId(currentDoctorId.Value, true).Any(c => c.ConsultationFiles.Any(f => f.DownloadId == id)))
                return Content("Download is not available any more.");

            if (file.DownloadBinary == null)
                return Content("Download data is not available any more.");

            var fileName = file.Filename;
            // An empty or blank stored content type falls back to the generic binary type. Uploads
            // sent as a raw request body are stored with an empty ContentType, so they are served
            // this way.
            var contentType = !string.IsNullOrWhiteSpace(file.ContentType) ? file.ContentType : "application/octet-stream";
            // Filename is stored without its extension, so the two are joined here; for example
            // "report" plus ".pdf" gives "report.pdf".
            var fileResult = new FileContentResult(file.DownloadBinary, contentType)
            {
                FileDownloadName = fileName + file.Extension
            };
            return fileResult;
        }

        /// <summary>
        /// Accepts one file from a registered customer, checks its extension and signature, stores
        /// it as a new Download and returns its GUID. The GUID is what the client uses to refer to
        /// the upload.
        /// </summary>
        [HttpPost]
        public ActionResult UploadFile()
        {
            if (!_workContext.CurrentCustomer.IsRegistered())
                return new HttpUnauthorizedResult();

            Stream stream = null;
            var fileName = "";
            // Will hold MIME type like "image/gif".
            var contentType = "";

            // Two upload styles are handled. When no "qqfile" value is present, the file comes
            // from the multipart form. Otherwise the raw request body is the file and "qqfile"
            // carries its name.
            if (String.IsNullOrEmpty(Request["qqfile"]))
            {
                // IE
                HttpPostedFileBase httpPostedFile = Request.Files[0];
                if (httpPostedFile == null)
                    throw new ArgumentException("No file uploaded");
                stream = httpPostedFile.InputStream;
                // Path.GetFileName drops any client-side directory part that some browsers send
                // with the file name.
                fileName = Path.GetFileName(httpPostedFile.FileName);
                contentType = httpPostedFile.ContentType;
            }
            else
            {
                //Webkit, Mozilla
                stream = Request.InputStream;
                // In this branch no MIME type is read, so contentType stays empty.
                fileName = Request["qqfile"];
            }

            // The whole stream is read into memory, sized by its reported Length.
            var fileBinary = new byte[stream.Length];
            stream.Read(fileBinary, 0, fileBinary.Length);

            // The extension is lowercased so the accepted-extension lookup is case-insensitive;
            // "Scan.PDF" yields ".pdf".
            var fileExtension = Path.GetExtension(fileName);
            if (!String.IsNullOrEmpty(fileExtension))
                fileExtension = fileExtension.ToLowerInvariant();

            var acceptedFileExtensions = _customerService.GetCustomersFilesAcceptedExtensions(false);
            // Both the extension list and the file's content signature must agree, and either
            // failure returns the same disclaimer message. That message is formatted with the
            // configured maximum upload size.
            if (!acceptedFileExtensions.Contains(fileExtension) || !CommonHelper.FileSignatureMatchesExtension(stream, fileExtension))
            {

                return Json(new
                {
                    success = false,
                    message = string.Format(_localizationService.GetResource("UploadedFiles.Restrictions.Disclaimer"),
                                CustomerConstants.MaxUploadSizeMB)
                });
            }

            // Only the base name is kept and trimmed, so "  Scan .pdf" becomes "Scan". A name made
            // only of an extension, such as ".pdf", ends up empty and is rejected below.
            fileName = Path.GetFileNameWithoutExtension(fileName).Trim();

            if (string.IsNullOrWhiteSpace(fileName))
            {
                // From here on, replies use a "text/plain" content type instead of the default
                // JSON type.
                return Json(new
                {
                    success = false,
                    message = _localizationService.GetResource("Account.MyDocument.FileTitleRequired"),
                }, "text/plain");
            }

            // FileTitleForbiddenCharacters is a space-separated list. Each entry is trimmed and
            // the title is rejected if it contains any one of them.
            if (CustomerConstants.FileTitleForbiddenCharacters.Split(' ').Any(x => fileName.Contains(x.Trim())))
            {
                return Json(new
                {
                    success = false,
                    message = string.Format(_localizationService.GetResource("UploadedFiles.Restrictions.SpecialCharacters"),
                    CustomerConstants.FileTitleForbiddenCharacters)
                }, "text/plain");
            }

            var download = new Download
            {
                DownloadGuid = Guid.NewGuid(),
                UseDownloadUrl = false,
                DownloadUrl = "",
                DownloadBinary = fileBinary,
                ContentType = contentType,
                //We store filename without extension for downloads
                Filename = fileName,
                Extension = fileExtension,
                IsNew = true
            };
            // The activity log entry is written after the insert so that it can record the new
            // download's Id.
            _downloadService.InsertDownload(download);

            //activity log
            _customerActivityService.InsertActivity("Document.Uploaded", _localizationService.GetResource("ActivityLog.Document.Uploaded"),
                download.Id, _workContext.CurrentCustomer.Id);
            // The GUID, not the numeric id, is returned to the client as the handle for the new
            // file.
            return Json(new
            {
                success = true,
                message = "FileUploaded",
                downloadGuid = download.DownloadGuid
            }, "text/plain");
        }

        /// <summary>
        /// Removes anything between "&lt;" and the nearest following "&gt;", so
        /// "&lt;b&gt;Hi&lt;/b&gt;" becomes "Hi". The two-second match timeout makes Regex throw
        /// RegexMatchTimeoutException instead of running without limit.
        /// </summary>
        public static string StripHTML(string input)
        {
            return Regex.Replace(input, "<.*?>", String.Empty, RegexOptions.None, TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Renders the posted content into a PDF for a patient and queues an email to the patient,
        /// with the calling practitioner in CC. The JSON "error" field holds either "Done !" or
        /// "Error !".
        /// </summary>
        [Authorize]
        [HttpPost]
        public ActionResult GeneratePatientDoc(string customerEmail, string emailContent, string outputType)
        {
            if (!String.IsNullOrEmpty(customerEmail) && !String.IsNullOrEmpty(emailContent))
            {
                var emailAccount = _emailAccountService.GetEmailAccountById(_emailAccountSettings.DefaultEmailAccountId);
                var customer = _customerService.GetCustomerByEmail(customerEmail);
                var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
                // Because && binds tighter than ||, the request is refused when the customer or
                // the practitioner is missing. It is also refused when the practitioner has
                // neither a consultation history with the patient nor shared access to them.
                // Either of those two links is enough.
                if (customer == null || doctor == null || !_doctorService.CustomerHasConsultationsHistoryWithDoctor(doctor.Id, customer.Id) && !_doctorService.DoctorHasSharedAccessToPatient(doctor.Id, customer.Id))
                    return Json(new { error = "Error !" });
                byte[] buffer;
                // The PDF service writes into the memory stream, and the bytes are copied out with
                // ToArray while the stream is still in scope.
                using (MemoryStream stream = new MemoryStream())
                {
                    _pdfService.GetPdfByteArray(stream, emailContent, customer, outputType);
                    buffer = stream.ToArray();
                }

                // Subject and body are both built as outputType + " for " + the patient's email.
                // The email is queued at low priority rather than sent here.
                var queuedEmail = new QueuedEmail
                {
                    Priority = QueuedEmailPriority.Low,
                    From = emailAccount.Email,
                    FromName = emailAccount.DisplayName,
                    To = customerEmail,
                    CC = _workContext.CurrentCustomer.Email,
                    Subject = outputType + " for " + customerEmail,

                    Body = outputType + " for " + customerEmail,
                    CreatedOnUtc = DateTime.UtcNow,
                    EmailAccountId = emailAccount.Id,

                    AttachmentFileName = outputType +
                                         "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + ".pdf",
                    Attachment = buffer
                };

                _queuedEmailService.InsertQueuedEmail(queuedEmail);

                return Json(new
                {
                    error = "Done !"
                });
            }
            else
            {
                return Json(
                    new
                    {
                        error = "Error !"
                    }
                );
            }
        }

        #region Consultation notes

        /// <summary>
        /// Adds a note by the calling practitioner to a consultation. With isConsultationRoom set,
        /// it returns the refreshed list of the caller's own notes as HTML.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult AddNewNote(int consultationId, string noteTitle, string noteBody, bool isConsultationRoom = false)
        {
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            // Inactive practitioners are refused in the same way as customers without a
            // practitioner record.
            if (doctorDetails == null || !doctorDetails.Active) return Json(new
            {
                error = true
            });
            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null) return Json(new
            {
                error = true
            });

            // Membership is tested inline here. It checks the lead practitioner and the
            // participants that carry a practitioner id, which is the same rule as
            // DoctorIsPartOfTheConsultation.
            var doctorIsPartOfTheConsultation = consultation.OnlineNutritionistId == doctorDetails.Id || 
                                                consultation.ConsultationParticipants.Where(x => x.OnlineNutritionistId.HasValue)
                                                    .Select(x => x.OnlineNutritionistId)
                                                    .Contains(doctorDetails.Id);
            if (!doctorIsPartOfTheConsultation)
            {
                return Json(new
                {
                    error = true
                });
            }

            // Notes may only be written while HasUnfinishedQuestionnaire reports an unfinished
            // medical questionnaire for this consultation. When it reports none, the call is
            // refused with the restriction message.
            var medicalQuestionnaireOpen = _questionnaireService.HasUnfinishedQuestionnaire(
                new List<int> { consultationId },
                Nop.Core.Domain.Questionnaire.QuestionnaireTypes.MedicalQuestionnaire);
            var consultationAccessRestricted = !medicalQuestionnaireOpen;

            if (consultationAccessRestricted)
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("Consultation.Notes.MedicalReport.Restriction")
                });
            }

            if (string.IsNullOrEmpty(noteTitle) || string.IsNullOrEmpty(noteBody))
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("Common.AllFieldsRequired")
                });
            }

            // Limits apply to the text as sent. A 101-character title or a 1001-character body is
            // rejected, and both the note and the room view rely on these bounds.
            if (noteTitle.Length > 100 || noteBody.Length > 1000)
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("common.text.maxlength.exceeded")
                });
            }

            // Unlike EditNote, the title and body are stored without trimming.
            var consultationNote = new ConsultationNote
            {
                ConsultationId = consultationId,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                Title = noteTitle,
                Body = noteBody,
                OnlineNutritionistId = doctorDetails.Id
            };

            _doctorService.InsertConsultationNote(consultationNote);

            if (isConsultationRoom)
            {
                return Json(new
                {
                    error = false,
                    consultationNotes = RenderPartialViewToString("../ConsultationNotes/_DoctorNotes", new ConsultationNotesListModel
                    {
                        Notes = GetCurrentSpecialistsNotes(consultationId, doctorDetails.Id),
                        CanEditNotes = !consultationAccessRestricted
                    })
                });
            }
            else
            {
                return Json(new
                {
                    error = false
                });
            }
        }

        /// <summary>
        /// Updates the title and body of an existing note. Only the note's author may do this, and
        /// only when the note belongs to the given consultation.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult EditNote(int noteId, int consultationId, string noteTitle, string noteBody, bool isConsultationRoom = false)
        {
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorDetails == null || !doctorDetails.Active) return Json(new
            {
                error = true
            });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null) return Json(new
            {
                error = true
            });

            var consultationNote = _doctorService.GetConsultationNoteById(noteId);
            // Tying the note to both the caller and the consultation id stops a note id from
            // another consultation or another author from being edited through this call.
            if (consultationNote == null ||
                consultationNote.OnlineNutritionistId != doctorDetails.Id ||
                consultationNote.ConsultationId != consultation.Id)
            {
                return Json(new
                {
                    error = true
                });
            }

            // The same questionnaire gate as AddNewNote applies, so a note cannot be changed once
            // no unfinished medical questionnaire remains.
            var medicalQuestionnaireOpen = _questionnaireService.HasUnfinishedQuestionnaire(
                new List<int> { consultationId },
                Nop.Core.Domain.Questionnaire.QuestionnaireTypes.MedicalQuestionnaire);

            var consultationAccessRestricted = !medicalQuestionnaireOpen;
            if (consultationAccessRestricted)
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("Consultation.Notes.MedicalReport.Restriction")
                });
            }

            if (string.IsNullOrEmpty(noteTitle) || string.IsNullOrEmpty(noteBody))
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("Common.AllFieldsRequired")
                });
            }

            if (noteTitle.Length > 100 || noteBody.Length > 1000)
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("common.text.maxlength.exceeded")
                });
            }

            // Lengths are checked before trimming. A title of 100 characters plus surrounding
            // spaces is rejected even though it would fit once trimmed.
            consultationNote.Title = noteTitle.Trim();
            consultationNote.Body = noteBody.Trim();
            consultationNote.UpdatedOnUtc = DateTime.UtcNow;

            _doctorService.UpdateConsultationNote(consultationNote);

            if (isConsultationRoom)
            {
                return Json(new
                {
                    error = false,
                    consultationNotes = RenderPartialViewToString("../ConsultationNotes/_DoctorNotes", new ConsultationNotesListModel
                    {
                        Notes = GetCurrentSpecialistsNotes(consultationId, doctorDetails.Id),
                        CanEditNotes = !consultationAccessRestricted
                    })
                });
            }
            else
            {
                return Json(new
                {
                    error = false
                });
            }
        }

        /// <summary>
        /// Marks a note as deleted under the same author, consultation and questionnaire rules as
        /// EditNote, but reports the restriction with a delete-specific message.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult DeleteNote(int noteId, int consultationId, bool isConsultationRoom = false)
        {
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorDetails == null || !doctorDetails.Active) return Json(new
            {
                error = true
            });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null)
            {
                return Json(new
                {
                    error = true
                });
            }

            var consultationNote = _doctorService.GetConsultationNoteById(noteId);
            if (consultationNote == null || 
                consultationNote.ConsultationId != consultation.Id || 
                doctorDetails.Id != consultationNote.OnlineNutritionistId)
            {
                return Json(new
                {
                    error = true
                });
            }

            var medicalQuestionnaireOpen = _questionnaireService.HasUnfinishedQuestionnaire(
                new List<int> { consultationId },
                Nop.Core.Domain.Questionnaire.QuestionnaireTypes.MedicalQuestionnaire);

            var consultationAccessRestricted = !medicalQuestionnaireOpen;
            if (consultationAccessRestricted)
            {
                return Json(new
                {
                    error = true,
                    message = _localizationService.GetResource("Consultation.Notes.MedicalReport.DeleteRestriction")
                });
            }

            // The note is soft-deleted: the row is kept with IsDeleted set and a deletion time,
            // and it is saved through UpdateConsultationNote.
            consultationNote.DeletedOnUtc = DateTime.UtcNow;
            consultationNote.IsDeleted = true;
            _doctorService.UpdateConsultationNote(consultationNote);

            if (isConsultationRoom)
            {
                return Json(new
                {
                    error = false,
                    consultationNotes = RenderPartialViewToString("../ConsultationNotes/_DoctorNotes", new ConsultationNotesListModel
                    {
                        Notes = GetCurrentSpecialistsNotes(consultationId, doctorDetails.Id),
                        CanEditNotes = !consultationAccessRestricted
                    })
                });
            }
            else
            {
                return Json(new
                {
                    error = false
                });
            }
        }

        /// <summary>
        /// Returns the notes written by the other practitioners of a consultation, as HTML, to a
        /// caller who belongs to it.
        /// </summary>
        [Authorize]
        [HttpPost]
        public ActionResult LoadOtherSpecialistsNotes(int consultationId)
        {
            // Any exception gets the same reply as a non-member. That includes a caller with no
            // practitioner record, where currentDoctor.Id throws, and a missing consultation.
            try
            {
                var consult = _doctorService.GetConsultationById(consultationId);
                var currentDoctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
                if (!DoctorIsPartOfTheConsultation(consult, currentDoctor.Id))
                    return Json(new { error = false });
                return Json(new
                {
                    error = true,
                    html = RenderPartialViewToString("../ConsultationNotes/_OtherDoctorNotes", GetOtherSpecialistsNotes(consult, currentDoctor.Id))
                });
            }
            catch
            {
                return Json(new
                {
                    error = false
                });
            }
        }

        /// <summary>Whether that practitioner leads the consultation or takes part in it.</summary>
        private bool DoctorIsPartOfTheConsultation(Consultation consultation, int? doctorId)
        {
            // A null id fails at once. Otherwise the caller is a member if they lead the
            // consultation or appear among its participants; for example, with lead 7 and
            // participants 3 and 5, ids 7 and 5 pass and 4 fails.
            return doctorId.HasValue && (consultation.OnlineNutritionistId == doctorId || consultation.ConsultationParticipants.Any(x => x.OnlineNutritionistId == doctorId));
        }

        /// <summary>
        /// Builds the "other specialists" note list for one consultation, newest update first.
        /// </summary>
        private List<ConsultationNoteModel> GetOtherSpecialistsNotes(Consultation consultation, int? currentDoctorId)
        {
            // Starts from the practitioner ids of all participants; participants with no
            // practitioner id are skipped.
            var doctorIds = consultation.ConsultationParticipants
                .Where(x => x.OnlineNutritionistId.HasValue)
                .Select(x => x.OnlineNutritionistId.Value)
                .ToList();

            // A caller who is not the lead swaps themselves out for the lead. For example, with
            // lead 7, participants [3, 5] and caller 5, the list becomes [3, 7]. When the caller
            // is the lead, or the id is null, the participant list is used as it is. List.Remove
            // removes only the first match.
            if (currentDoctorId.HasValue && currentDoctorId != consultation.OnlineNutritionistId)
            {
                doctorIds.Remove(currentDoctorId.Value);
                doctorIds.Add(consultation.OnlineNutritionistId);
            }

            var notes = _doctorService.GetConsultationNotesByConsultationIdAndOnlineNutritionistsIds(consultation.Id, doctorIds);
            var model = new List<ConsultationNoteModel>();

            foreach (var note in notes.OrderByDescending(x => x.UpdatedOnUtc))
            {
                model.Add(new ConsultationNoteModel
                {
                    Id = note.Id,
                    ConsultationId = note.ConsultationId,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(note.CreatedOnUtc, DateTimeKind.Utc),
                    UpdatedOn = _dateTimeHelper.ConvertToUserTime(note.UpdatedOnUtc, DateTimeKind.Utc),
                    Body = note.Body,
                    Title = note.Title,
                    Author = note.OnlineNutritionist?.FullName
                });
            }

            return model;
        }

        /// <summary>
        /// Returns the caller's own notes for a consultation, newest update first, in the same
        /// shape as GetOtherSpecialistsNotes. The add, edit and delete actions use it to redraw the
        /// room's note list.
        /// </summary>
        private List<ConsultationNoteModel> GetCurrentSpecialistsNotes(int consultationId, int currentDoctorId)
        {
            var model = new List<ConsultationNoteModel>();
            var notes = _doctorService.GetConsultationNotesByConsultationIdAndOnlineNutritionistId(consultationId, currentDoctorId);
            foreach (var note in notes.OrderByDescending(c => c.UpdatedOnUtc))
            {
                model.Add(new ConsultationNoteModel
                {
                    Id = note.Id,
                    ConsultationId = note.ConsultationId,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(note.CreatedOnUtc, DateTimeKind.Utc),
                    UpdatedOn = _dateTimeHelper.ConvertToUserTime(note.UpdatedOnUtc, DateTimeKind.Utc),
                    Body = note.Body,
                    Title = note.Title,
                    Author = note.OnlineNutritionist?.FullName
                });
            }

            return model;
        }

        /// <summary>
        /// Searches a consultation's notes by keyword and returns them as HTML with a count, but
        /// only to a member of the consultation.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult FilterConsultationNotes(int consultationId, string keyWord)
        {
            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null)
                return Json(new { html = "", error = true });

            // These results are ordered oldest update first, unlike the other note lists, which
            // put the newest first.
            var notes = _doctorService.FilterConsultationNotes(consultationId, keyWord)
                .OrderBy(x => x.UpdatedOnUtc);
            var model = new List<PatientConsultationNoteModel>();
            var currentDoctorId = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id)?.Id;
            if (!DoctorIsPartOfTheConsultation(consultation, currentDoctorId))
                return Json(new { html = "", error = true });
            foreach (var note in notes)
            {
                var noteModel = new PatientConsultationNoteModel
                {
                    Id = note.Id,
                    ConsultationId = note.ConsultationId,
                    CreatedOnUtc = note.CreatedOnUtc.ToString("yyyy-MM-dd"),
                    UpdatedOnUtc = note.UpdatedOnUtc.ToString("yyyy-MM-dd"),
                    Title = note.Title,
                    Body = note.Body,
                    ConsultationIsSpecialistBoard = consultation.IsSpecialistsBoard
                };

                // Notes without a practitioner id get no author fields. IsSpecialistNote marks the
                // notes the caller wrote, so the view can tell their own notes apart.
                if (note.OnlineNutritionistId.HasValue)
                {
                    noteModel.NutritionistId = note.OnlineNutritionistId.Value;
                    noteModel.NutritionistName = note.OnlineNutritionist.FullName;
                    noteModel.IsSpecialistNote = noteModel.NutritionistId == currentDoctorId;
                }

                model.Add(noteModel);
            }

            return Json(new
            {
                html = RenderPartialViewToString("../ConsultationNotes/_FilteredConsultationNotes", model),
                totalNodes = model.Count,
                error = false,
            });
        }

        /// <summary>
        /// Returns one note's title, body and creation time to a member of its consultation.
        /// isAllowedToEdit is true only for the note's author.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult GetConsultationNoteByConsultationIdAndNoteId(int noteId, int consultationId)
        {
            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null)
                return Json(new { error = true });

            var note = _doctorService.GetConsultationNoteById(noteId);
            if (note == null)
                return Json(new { error = true });
            // Requiring the note to belong to the given consultation keeps membership in one
            // consultation from exposing notes of another.
            if (note.ConsultationId != consultation.Id)
            {
                return Json(new
                {
                    error = true
                });
            }

            var currentDoctorId = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id)?.Id;
            if (!DoctorIsPartOfTheConsultation(consultation, currentDoctorId))
                return Json(new { error = true });
            var isAllowedToEdit = currentDoctorId.HasValue && currentDoctorId == note.OnlineNutritionistId;

            return Json(new
            {
                description = note.Body,
                title = note.Title,
                creationDate = _dateTimeHelper.ConvertToUserTime(note.CreatedOnUtc, DateTimeKind.Utc)
                                              .ToString("dd.MM.yyyy HH:mm")
                                              .Replace('.', '/'),
                error = false,
                isAllowedToEdit
            });
        }

        /// <summary>
        /// Renders the full notes panel of a consultation for an active practitioner who belongs to
        /// it.
        /// </summary>
        [HttpPost]
        [Authorize]
        public ActionResult GetConsultationNotesByConsultationId(int consultationId)
        {
            var doctorDetails = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (doctorDetails == null || !doctorDetails.Active) return Json(new { html = "", error = true });

            var consultation = _doctorService.GetConsultationById(consultationId);
            if (consultation == null) return Json(new { html = "", error = true });
            if (!DoctorIsPartOfTheConsultation(consultation, doctorDetails.Id)) return Json(new { html = "", error = true });

            var model = new PatientConsultationModel();
            // PreparePatientConsultationExtendedModel fills the model from the consultation and
            // the caller's practitioner record. The board flag is then set here on the same model.
            PreparePatientConsultationExtendedModel(consultation, model, doctorDetails);
            model.IsSpecialistsBoard = consultation.IsSpecialistsBoard;

            return Json(new
            {
                html = RenderPartialViewToString("../ConsultationNotes/_ConsultationNotesDetails", model),
                error = false,
            });

        }
        #endregion
    }
}
