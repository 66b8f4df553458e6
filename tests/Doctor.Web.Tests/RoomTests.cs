/*
 * Integration tests that drive the consultation-room endpoints of the running site over HTTP,
 * acting as a given customer id on each request, and look for expected fragments in the returned
 * HTML or JSON text. Every request goes through the shared Site fixture of the "site" collection.
 * Within a test, later requests see what earlier ones changed, and the room test depends on that
 * order. Most tests check the participant's success path and then the refusal body that
 * OtherDoctor gets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Doctor.Web.Tests
{
    /// <summary>
    /// The consultation room. Data: doctor 400 (Dana) has the opened board consultation 400 with patient 402 (Petra) and
    /// specialist 401 (Sam); Sam is the main doctor of board consultation 401 with patient 403 (Luke) and specialist Dana,
    /// not yet started. Nina (800) is a new patient with no chat user yet.
    /// </summary>
    [Collection("site")]
    public class RoomTests
    {
        /// <summary>
        /// Integer ids go into the customer cookie; OtherDoctor (5) takes part in neither
        /// consultation, so every request made as that id checks a refusal.
        /// </summary>
        private const int Dana = 400, Sam = 401, OtherDoctor = 5;
        /// <summary>
        /// Patients are addressed by GUID in the customerGuid form field, while doctors act through
        /// the integer cookie id.
        /// </summary>
        private const string Luke = "6f1f0c6e-0403-4000-8000-000000000403", Nina = "6f1f0c6e-0800-4000-8000-000000000800";
        private readonly Site site;

        /// <summary>
        /// xUnit builds a new RoomTests for each test and passes in the one Site created for the
        /// collection.
        /// </summary>
        public RoomTests(Site site) => this.site = site;

        /// <summary>POSTs the form (name, value, name, value…) and gives the body with JSON escapes undone.</summary>
        private string Post(string action, int customer, params string[] form)
        {
            // Arguments are read as name/value pairs; an odd count throws on form[i + 1], and a
            // repeated name keeps its last value, so ("a","1","a","2") sends a=2.
            var fields = new Dictionary<string, string>();
            for (var i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
            // The dictionary is never null here, so Site.Send always makes this a POST.
            var response = site.Send("Medical/Room/" + action, customer, fields);
            // Any non-200 answer fails the test, redirects included, because Site does not follow
            // them.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Regex.Unescape(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Index_shows_the_opened_consultation()
        {
            // Get also asserts a 200, so a redirect away from the room fails here.
            var page = site.Get("Medical/Room/Index", Dana);
            Assert.Contains("Consultation 400 with Petra Patient", page);
            Assert.Contains("Specialists board: Dana Room, Sam Board", page);
            Assert.Contains("petra patient: Hello, I feel tired after lunch.", page);
            Assert.Contains("Recommendation 400: Drink more water", page);
            Assert.Contains("Blood pressure - Slightly high", page);
            Assert.Contains("Note 401 by Sam Board", page);
            Assert.Contains("lab-results.pdf, uploaded by Petra Patient", page);
            Assert.Contains("diet-plan.pdf", page);
            Assert.Contains("Medical document: Nutrition findings", page);
            // The table cells are rendered as "value (comment)" and "#id", the same forms the
            // vitals and history test checks.
            Assert.Contains("<td>6.5 (woke twice)</td>", page);
            Assert.Contains("<td>#402</td>", page);
        }

        [Fact]
        public void A_room_opened_by_its_main_doctor_is_shown_until_it_is_closed()
        {
            // Sam's consultation has not been started yet, so the index redirects to /Medical; the
            // redirect is not followed, so Location can be read.
            Assert.Equal("/Medical", site.Send("Medical/Room/Index", Sam).Headers.Location.OriginalString);
            // Only the main doctor may start consultation 401; any other doctor gets this message.
            Assert.Contains("Only Sam Board can start this consultation.", Post("InitRoom", OtherDoctor, "customerGuid", Luke, "consultationId", "401"));
            Assert.Contains("\"anyOpenedConnections\":false", Post("CheckForOpenedConnections", Sam, "customerGuid", Luke, "consultationId", "401"));
            // A patient with no chat user yet reports no open connection rather than failing.
            Assert.Contains("\"anyOpenedConnections\":false", Post("CheckForOpenedConnections", Sam, "customerGuid", Nina, "consultationId", "401"));

            // The result comes back as the string "true", not a JSON boolean.
            Assert.Equal("{\"result\":\"true\"}", Post("InitRoom", Sam, "customerGuid", Luke, "consultationId", "401"));
            Assert.Contains("\"anyOpenedConnections\":true", Post("CheckForOpenedConnections", Sam, "customerGuid", Luke, "consultationId", "401"));
            Assert.Contains("Consultation 401 with Luke Later", site.Get("Medical/Room/Index", Sam));
            // Dana is the specialist on 401, so she can leave the room Sam started.
            Assert.Contains("Dana Room left the consultation.", Post("LeaveRoom", Dana, "consultationId", "401"));

            // The body must be exactly one chatGuid field holding a 36-character lowercase GUID.
            Assert.Matches("^\\{\"chatGuid\":\"[0-9a-f-]{36}\"\\}$", Post("CloseConnection", Sam, "patientArrived", "true"));
            var index = site.Send("Medical/Room/Index", Sam);
            // After closing, the index no longer shows the room and answers with a 302.
            Assert.Equal(HttpStatusCode.Found, index.StatusCode);
            // Set-Cookie is visible only because Site turns off the client's cookie handling.
            Assert.Contains(index.Headers.GetValues("Set-Cookie"), c => c.StartsWith("ConsultationMissed=True"));
            Assert.Contains("\"anyOpenedConnections\":false", Post("CheckForOpenedConnections", Sam, "customerGuid", Luke, "consultationId", "401"));
        }

        [Fact]
        public void Recommendations_are_added_and_deleted_by_the_main_doctor()
        {
            // The server assigns the new recommendation id, so the pattern below accepts any
            // number.
            var added = Post("AddNewRecommendation", Dana, "body", "Eat fish twice a week", "consultationId", "400");
            Assert.Contains("\"isSuccess\":true", added);
            Assert.Matches("Recommendation \\d+: Eat fish twice a week", added);
            // A body of 1001 characters is rejected.
            Assert.Contains("The text is too long.", Post("AddNewRecommendation", Dana, "body", new string('a', 1001), "consultationId", "400"));
            // The response must no longer hold the text of recommendation 401 once it is deleted.
            Assert.DoesNotContain("Walk daily", Post("DeleteRecommendation", Dana, "recomid", "401", "consultationId", "400"));
            // Dana is the main doctor of 400 and may change the visit requirement; Sam, only a
            // specialist there, gets isSuccess false.
            Assert.Contains("\"isSuccess\":true", Post("UpdateConsultationVisitRequirement", Dana, "consultationId", "400", "requireVisit", "true"));
            Assert.Contains("\"isSuccess\":false", Post("UpdateConsultationVisitRequirement", Sam, "consultationId", "400", "requireVisit", "false"));
        }

        [Fact]
        public void A_follow_up_is_checked_and_scheduled()
        {
            // A date five days ahead is accepted; the request sends it as yyyyMMdd and the answer
            // carries it as dd/MM/yyyy.
            var date = DateTime.Today.AddDays(5);
            Assert.Contains("\"fullDate\":\"" + date.ToString("dd/MM/yyyy"), Post("GetCalendarCorrectDateForDate", Dana, "selectedDate", date.ToString("yyyyMMdd")));
            // Today itself is rejected, so a follow-up must lie after today.
            Assert.Contains("Choose a later date.", Post("GetCalendarCorrectDateForDate", Dana, "selectedDate", DateTime.Today.ToString("yyyyMMdd")));
            // Scheduling takes the date in the dd/MM/yyyy form the calendar check returned.
            Assert.Equal("{\"isSuccess\":true}", Post("ScheduleFollowUpReminder", Dana, "consultationId", "400", "selectedDate", date.ToString("dd/MM/yyyy")));
        }

        [Fact]
        public void Files_are_uploaded_listed_and_read_back()
        {
            // The raw bytes are the POST body and the file name travels in the qqfile query value.
            var upload = site.Send("Medical/Room/UploadFile?qqfile=scan.pdf", Dana, new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4 scan")));
            // Groups[1].Value is empty when the pattern does not match, which the next assert
            // catches.
            var guid = Regex.Match(upload.Content.ReadAsStringAsync().Result, "\"downloadGuid\":\"([0-9a-f-]{36})\"").Groups[1].Value;
            Assert.NotEmpty(guid);
            // Attaching the upload to consultation 400 returns the file list with the new entry.
            Assert.Contains("scan.pdf, uploaded by Dana Room", Post("UploadConsultationFile", Dana, "consultationId", "400", "downloadGuid", guid));
            var files = Post("RenderUploadedFiles", Dana, "consultationId", "400");
            Assert.Contains("lab-results.pdf", files);
            Assert.Contains("scan.pdf", files);
            // Id 400 here is an uploaded file, lab-results.pdf, not the consultation.
            var file = site.Send("Medical/Room/GetUploadedFile/400", Dana);
            Assert.Equal("%PDF-1.4 lab results", file.Content.ReadAsStringAsync().Result);
            // The header file name may arrive in quotes, so they are trimmed before comparing.
            Assert.Equal("lab-results.pdf", file.Content.Headers.ContentDisposition.FileName.Trim('"'));
            // Outsiders are refused in three shapes: a plain message, {"error":false} and
            // {"isSuccess":false}.
            Assert.Equal("Download is not available any more.", site.Send("Medical/Room/GetUploadedFile/400", OtherDoctor).Content.ReadAsStringAsync().Result);
            Assert.Equal("{\"error\":false}", Post("RenderUploadedFiles", OtherDoctor, "consultationId", "400"));
            Assert.Equal("{\"isSuccess\":false}", Post("UploadConsultationFile", OtherDoctor, "consultationId", "400", "downloadGuid", guid));

            // A multipart upload named tool.exe must be rejected with success false.
            var exe = new MultipartFormDataContent { { new ByteArrayContent(Encoding.ASCII.GetBytes("MZ")), "file", "tool.exe" } };
            Assert.Contains("\"success\":false", site.Send("Medical/Room/UploadFile", Dana, exe).Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void A_patient_document_is_made_and_queued()
        {
            // Petra's address gives "Done !"; an address of someone outside the consultation gives
            // "Error !", both under the key "error".
            Assert.Equal("{\"error\":\"Done !\"}", Post("GeneratePatientDoc", Dana, "customerEmail", "petra.room@example.org", "emailContent", "Rest well", "outputType", "Recommendations"));
            Assert.Equal("{\"error\":\"Error !\"}", Post("GeneratePatientDoc", Dana, "customerEmail", "rita.regular@example.org", "emailContent", "Rest well", "outputType", "Recommendations"));
        }

        [Fact]
        public void Notes_are_written_while_the_medical_questionnaire_is_open()
        {
            // Notes are added here in consultation-room mode.
            var added = Post("AddNewNote", Dana, "consultationId", "400", "noteTitle", "Sugar", "noteBody", "Check glucose", "isConsultationRoom", "true");
            // The lazy [^<]*? skips the author text after the id without crossing into the next
            // tag, capturing e.g. "405" from "Note 405, …: Sugar - Check glucose".
            var id = Regex.Match(added, "Note (\\d+), [^<]*?: Sugar - Check glucose").Groups[1].Value;
            Assert.NotEmpty(id);
            Assert.Contains("Sugar level - Check glucose weekly", Post("EditNote", Dana, "noteId", id, "consultationId", "400", "noteTitle", "Sugar level", "noteBody", "Check glucose weekly", "isConsultationRoom", "true"));
            // After deletion the rendered list must not hold "Note id," for that id.
            Assert.DoesNotContain("Note " + id + ",", Post("DeleteNote", Dana, "noteId", id, "consultationId", "400", "isConsultationRoom", "true"));
            // Without isConsultationRoom and on the unstarted consultation 401, adding a note is
            // refused.
            Assert.Contains("Notes can be written only while the medical questionnaire is open.", Post("AddNewNote", Sam, "consultationId", "401", "noteTitle", "Title", "noteBody", "Body"));
        }

        [Fact]
        public void Notes_are_read_filtered_and_ordered_by_date()
        {
            // The keyword "cardio" matches only Sam's note 401, so the total is 1.
            var filtered = Post("FilterConsultationNotes", Dana, "consultationId", "400", "keyWord", "cardio");
            Assert.Contains("Note 401 by Sam Board", filtered);
            Assert.Contains("\"totalNodes\":1", filtered);
            Assert.Contains("\"title\":\"Cardio view\"", Post("GetConsultationNoteByConsultationIdAndNoteId", Dana, "noteId", "401", "consultationId", "400"));
            // Dana may read Sam's note but not edit it.
            Assert.Contains("\"isAllowedToEdit\":false", Post("GetConsultationNoteByConsultationIdAndNoteId", Dana, "noteId", "401", "consultationId", "400"));
            var details = Post("GetConsultationNotesByConsultationId", Dana, "consultationId", "400");
            // Notes must come in the order 401, 402, 400; the whole body is passed as the message
            // so a failure shows it.
            Assert.True(details.IndexOf("Note 401") < details.IndexOf("Note 402") && details.IndexOf("Note 402") < details.IndexOf("Note 400"), details);
            Assert.Contains("Cardio view - Heart sounds normal", Post("LoadOtherSpecialistsNotes", Dana, "consultationId", "400"));
            Assert.Equal("{\"html\":\"\",\"error\":true}", Post("FilterConsultationNotes", OtherDoctor, "consultationId", "400", "keyWord", "cardio"));
            Assert.Equal("{\"error\":true}", Post("GetConsultationNoteByConsultationIdAndNoteId", OtherDoctor, "noteId", "401", "consultationId", "400"));
            Assert.Equal("{\"error\":false}", Post("LoadOtherSpecialistsNotes", OtherDoctor, "consultationId", "400"));
        }

        [Fact]
        public void Medical_document_questionnaires_are_checked_answered_and_stored()
        {
            // A required text question with no UserInput fails validation with an error for
            // question 400.
            var answer = new[] { "questionnaireResponseDetails[0].QuestionId", "400", "questionnaireResponseDetails[0].SectionId", "400", "questionnaireResponseDetails[0].IsText", "true", "questionnaireResponseDetails[0].IsRequired", "true" };
            Assert.Contains("\"validationResult\":false,\"errorMessages\":[{\"questionId\":400", Post("ValidateQuestionnaire", Dana, answer));
            // A required choice question without AnswerId gives the required message; adding
            // AnswerId 402 to a copy of the list makes it valid.
            var choice = new[] { "questionnaireResponseDetails[0].QuestionId", "402", "questionnaireResponseDetails[0].SectionId", "401", "questionnaireResponseDetails[0].IsRequired", "true" };
            Assert.Contains("This answer is required.", Post("ValidateQuestionnaire", Dana, choice));
            Assert.Contains("\"validationResult\":true", Post("ValidateQuestionnaire", Dana, new List<string>(choice) { "questionnaireResponseDetails[0].AnswerId", "402" }.ToArray()));
            // A plain GET of GeneratePDFDocument answers 404.
            Assert.Equal(HttpStatusCode.NotFound, site.Send("Medical/Room/GeneratePDFDocument", Dana).StatusCode);
            Assert.Contains("Question 400: Diagnosis (required)", Post("GetMedicalDocQuestionnaireById", Dana, "questionnaireId", "402", "consultationId", "400"));
            Assert.Contains("Nutrition findings", Post("GetUncompletedRequiredMedicalDocumentsQuestionnaires", Dana, "consultationId", "400"));

            // The collection initializer appends the answer text to a copy, leaving answer
            // unchanged.
            var filled = new List<string>(answer) { "questionnaireResponseDetails[0].UserInput", "Mild anaemia" };
            // Saving for customer 402, Petra, succeeds; customer 403, Luke, is not the patient of
            // 400 and fails.
            Assert.Contains("\"Success\":true", Post("SaveMedicalDocumentQuestionnaire", Dana, new List<string>(filled) { "consultationId", "400", "questionnaireHeaderId", "402", "customerId", "402" }.ToArray()));
            Assert.Contains("\"Success\":false", Post("SaveMedicalDocumentQuestionnaire", Dana, new List<string>(filled) { "consultationId", "400", "questionnaireHeaderId", "402", "customerId", "403" }.ToArray()));
            // Once Nutrition findings is saved, no required document is left uncompleted.
            Assert.Contains("\"UncompletedMedicalDocuments\":[]", Post("GetUncompletedRequiredMedicalDocumentsQuestionnaires", Dana, "consultationId", "400"));
            // continueEditing false with generateDocument true finishes the report; Sam, who is
            // not the main doctor, gets Success false.
            var report = new List<string>(filled) { "questionnaireResponseHeaderId", "402", "continueEditing", "false", "generateDocument", "true" }.ToArray();
            Assert.Equal("{\"Success\":true,\"Finished\":true}", Post("SaveMedicalReport", Dana, report));
            Assert.Contains("\"Success\":false", Post("SaveMedicalReport", Sam, report));
        }

        [Fact]
        public void Vital_parameters_and_consultation_history_of_a_participant()
        {
            // The vitals listing takes its ids from the query string and is fetched with a GET.
            var vitals = site.Get("Medical/Room/VitalParamsListingView?customerId=402&consId=400&onlineNutritionistId=400", Dana);
            Assert.Contains("<td>Sleep hours</td>", vitals);
            Assert.Contains("<td>72 (after walk)</td>", vitals);
            var history = Post("GetParticipantConsHistory", Dana, "customerId", "402");
            // The history shows counts and rows for the given participant, including consultation
            // 403.
            Assert.Contains("Own consultations: 0, other consultations: 1", history);
            Assert.Contains("<td>#403</td>", history);
        }
    }
}
