/*
 * Checks the Patients pages over HTTP against the shared site, acting as the doctor, another
 * doctor, a doctor with no tie to the patients, a customer without a doctor account, or a guest.
 * Send turns a hand-written form string into fields. Post also requires status 200 and unescapes
 * the JSON body, so HTML returned inside JSON can be matched literally. Several tests write
 * through the shared site (documents, shares, questionnaire and recurrence assignments), and many
 * assertions are built from dates relative to today.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace Doctor.Web.Tests
{
    /// <summary>
    /// The Patients pages over HTTP. Data: Maria Popescu (300) with consultations 300 (Done, today-5d), 302 (pending,
    /// today+3d) and 305 of the doctor, 301 and 306 of the other doctor; Ion Ionescu (301, represented by a legal
    /// supervisor) and Elena Grup (302) in the group consultation 303; Paul's consultation 304 with the other doctor.
    /// </summary>
    [Collection("site")]
    public class PatientsTests
    {
        /// <summary>
        /// Customer ids used as the acting user. 5 is the other doctor of consultations 301, 304
        /// and 306, and 400 has no consultation with these patients.
        /// </summary>
        private const int OtherDoctor = 5, UnrelatedDoctor = 400;
        private readonly Site site;

        public PatientsTests(Site site) => this.site = site;

        /// <summary>A POST of the form to the action, as that customer.</summary>
        private HttpResponseMessage Send(string action, string form, int customer)
        {
            // Each pair is cut at its first '=', so a value may itself hold '='. Values are sent
            // as written, not URL-decoded, so "Let me in" keeps its spaces. A pair without '='
            // makes Substring throw, a repeated key keeps its last value, and "shareMsg=" gives an
            // empty value.
            var fields = new Dictionary<string, string>();
            foreach (var pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                fields[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
            return site.Send("Medical/Patients/" + action, customer, fields);
        }

        /// <summary>A POST whose JSON answer is returned with its string escapes decoded (HTML readable).</summary>
        private string Post(string action, string form, int customer = Customers.Doctor)
        {
            var response = Send(action, form, customer);
            // Access checks that answer 401 would fail here, so those tests call Send and read the
            // status instead.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Regex.Unescape(response.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Patient_list_and_the_keyword_filter()
        {
            var page = site.Get("Medical/Patients/Index");
            // Seed totals: four patients and one follow-up due today.
            Assert.Contains("Patients: <span id=\"patients-count\">4</span>, follow-ups today: <span id=\"followups-count\">1</span>", page);
            Assert.Contains("Maria Popescu", page);
            Assert.Contains("Elena Grup", page);

            // The keyword match ignores case, since "POP" finds Popescu. Her own follow-up count
            // is 1, while Elena's is 0.
            var popescu = Post("FilterCustomers", "keyword=POP");
            Assert.Contains("\"NrOfPatients\":1,\"NrOfFollowsUp\":1", popescu);
            Assert.Contains("Maria Popescu</a>", popescu);
            Assert.DoesNotContain("Elena Grup", popescu);
            Assert.Contains("\"NrOfPatients\":1,\"NrOfFollowsUp\":0", Post("FilterCustomers", "keyword=grup"));
            // A customer without a doctor account gets a 200 answer flagged NotAccessed from the
            // filter, but a redirect to "/" from the page.
            Assert.Contains("\"NotAccessed\":true", Post("FilterCustomers", "keyword=pop", Customers.NoDoctor));
            Assert.Equal("/", site.Send("Medical/Patients/Index", Customers.NoDoctor).Headers.Location.OriginalString);
        }

        [Fact]
        public void Patient_file_shows_details_history_files_questionnaires_and_vital_parameters()
        {
            var page = site.Get("Medical/Patients/ViewCustomerFile?customerid=300");
            // The expected age is the difference in years, less one if 15 April has not yet come
            // this year. For example, on 1 March 2030 this gives 2030 - 1985 - 1 = 44.
            Assert.Contains("1985/04/15 (" + (DateTime.Today.Year - 1985 - (DateTime.Today < new DateTime(DateTime.Today.Year, 4, 15) ? 1 : 0)) + " years)", page);
            Assert.Contains("+40 700 000 300", page);
            Assert.Contains("Own: <span id=\"own-count\">1</span>, other doctors: <span id=\"other-count\">1</span>", page);
            Assert.Contains("Check-up after the ECG", page);
            Assert.Contains("Prescription scan by Ana Doctor", page);
            Assert.Contains("Document: Blood test results by Maria Popescu", page);
            Assert.Contains("Template: Referral letter template", page);
            Assert.Contains("Weekly wellbeing: Weekly Monday", page);
            // A stored vital value is shown with an out-of-range mark.
            Assert.Contains("118 (out of range)", page);
            Assert.Contains("Blood glucose: 95", page);

            var represented = site.Get("Medical/Patients/ViewCustomerFile?customerid=301");
            // A represented patient shows the supervisor's contact data and has no vital
            // parameters section.
            Assert.Contains("Dana Ionescu, dana.ionescu@example.org, +40 700 000 301 (represented patient)", represented);
            Assert.DoesNotContain("Vital parameters", represented);

            // The other doctor has no consultation with Ion and no share of him.
            Assert.Equal("/Medical/Patients", site.Send("Medical/Patients/ViewCustomerFile?customerid=301", OtherDoctor).Headers.Location.OriginalString);
        }

        [Fact]
        public void Consultations_filter_own_and_other_doctors_and_vital_values_by_dates()
        {
            // The two flags pick consultations of the given doctor, of other doctors, or both, so
            // 300 and 301 fall on opposite sides.
            var own = Post("FilterPatientConsultations", "getOwnCons=true&getOtherCons=false&customerId=300&doctorId=1");
            Assert.Contains("<td>#300</td>", own);
            Assert.DoesNotContain("<td>#301</td>", own);
            var other = Post("FilterPatientConsultations", "getOwnCons=false&getOtherCons=true&customerId=300&doctorId=1");
            Assert.Contains("<td>#301</td>", other);
            Assert.DoesNotContain("<td>#300</td>", other);

            // The interval runs from three days ago to yesterday. The values 72 and 118 fall
            // inside it, and 80 lies outside.
            var from = DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd");
            var values = Post("GetPatientVitalParameterEntriesForDateInterval", "startDate=" + from + "&endDate=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "&customerId=300&vitalParamId=300&paramType=standard");
            Assert.Contains("\"Value\":\"72\"", values);
            Assert.Contains("\"Value\":\"118\"", values);
            Assert.DoesNotContain("\"Value\":\"80\"", values);

            // Another patient's data only to his doctors.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GetPatientVitalParameterEntriesForDateInterval", "customerId=300&vitalParamId=300&paramType=standard", Customers.NoDoctor).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("FilterPatientConsultations", "getOwnCons=true&getOtherCons=true&customerId=300&doctorId=1", UnrelatedDoctor).StatusCode);
        }

        [Fact]
        public void Consultation_chat_recommendations_and_uploaded_files()
        {
            var chat = Post("GetConsultationChatHistory", "consultationId=300");
            // Patient lines carry the "client" class.
            Assert.Contains("<li class=\"client\">", chat);
            Assert.Contains("Maria Popescu: The pain comes on the stairs.", chat);
            Assert.Contains("Ana Doctor: Please upload your last ECG.", chat);

            var recommendations = Post("GetConsultationRecommendationHistory", "consultationId=300");
            Assert.Contains("Walk thirty minutes every day and cut down on salt.", recommendations);
            Assert.Contains("Conclusions.pdf", recommendations);

            Assert.Contains("Prescription scan, uploaded by Ana Doctor", Post("GetConsultationUploadedFilesHistory", "consultationId=300"));
            // Paul's customer id equals the other doctor's practitioner id: his upload stays his.
            Assert.Contains("Knee x-ray, uploaded by Paul Patient", Post("GetConsultationUploadedFilesHistory", "consultationId=304"));
            // History requests without access answer 200 with a NotAccessed flag. This holds for
            // each of the three history actions, unlike the 401 of the data endpoints above.
            Assert.Contains("\"NotAccessed\":true", Post("GetConsultationChatHistory", "consultationId=300", Customers.NoDoctor));
            foreach (var action in new[] { "GetConsultationChatHistory", "GetConsultationRecommendationHistory", "GetConsultationUploadedFilesHistory" })
                Assert.Contains("\"NotAccessed\":true", Post(action, "consultationId=300", UnrelatedDoctor));

            // A message without a sender (the chat's own).
            Assert.Contains(": The consultation has ended.", Post("GetConsultationChatHistory", "consultationId=305"));
        }

        [Fact]
        public void Medical_documents_are_sent_as_pdfs()
        {
            // Letter and prescription take the same fields, so one form serves both.
            foreach (var action in new[] { "SendMedicalLetter", "SendMedicalRecipe" })
                Assert.Contains("\"success\":true", Post(action, "ConsultationId=300&PatientId=300&Diagnosis=Angina&LetterContent=Rest"));
            Assert.Contains("\"success\":true", Post("SendInternalMedicalLetter", "ConsultationId=300&PatientId=300&ToDoctorId=2&LetterContent=Please see her"));
            foreach (var action in new[] { "SendMedicalConclusions", "SendMedicalRecommendations", "SendMedicalRecommendationsConclusions" })
                Assert.Contains("\"success\":true", Post(action, "ConsultationId=300&PatientId=300&LetterContent=Walk"));
            Assert.Contains("\"success\":true", Post("SendMedicalTreatment", "ConsultationId=300&PatientId=300&MedicalTreatment=Aspirin"));
            // After the sends above, the letter appears in the consultation's recommendation
            // history as Medicalletter.pdf.
            Assert.Contains("Medicalletter.pdf", Post("GetConsultationRecommendationHistory", "consultationId=300"));

            // SendMedicalDocument answers with the id of the stored file. The regex takes its
            // digits for the download path, and with no match the path would end in an empty id.
            var sent = Post("SendMedicalDocument", "docType=SendMedicalConclusions&PatientId=300&ConsultationId=300&LetterContent=Walk");
            var download = site.Send("Medical/Patients/DownloadCustomerFile/" + Regex.Match(sent, "\"downloadId\":(\\d+)").Groups[1].Value, Customers.Doctor);
            Assert.Equal("application/pdf", download.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("%PDF", download.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void Medical_document_rules_group_consultation_and_no_consultation()
        {
            // No patient picked in a group consultation: one document per patient.
            Assert.Contains("\"isGroupConsultation\":true", Post("IsGroupConsultation", "selectedConsultationId=303"));
            // Although PatientId 301 is posted, SelectedPatientId 0 in group consultation 303
            // sends a document to each of its patients, 301 and 302.
            Assert.Contains("\"success\":true", Post("SendMedicalConclusions", "ConsultationId=303&PatientId=301&SelectedPatientId=0&LetterContent=Screening done"));
            foreach (var patient in new[] { 301, 302 })
                Assert.Contains("Medicalconclusions.pdf", Post("GetConsultationUploadedFilesHistory", "consultationId=303&customerId=" + patient));

            // Without a consultation the document goes to the patient.
            Assert.Contains("\"success\":true", Post("SendMedicalLetter", "PatientId=302&Diagnosis=Check&LetterContent=From the file"));

            // Missing LetterContent gives the required-fields message. A 101-character diagnosis
            // is refused as too long.
            Assert.Contains("Please fill in the required fields.", Post("SendMedicalLetter", "ConsultationId=300&PatientId=300&Diagnosis=Angina"));
            Assert.Contains("The diagnosis is too long.", Post("SendMedicalRecipe", "ConsultationId=300&PatientId=300&LetterContent=x&Diagnosis=" + new string('d', 101)));
            Assert.Contains("Choose the doctor the letter goes to.", Post("SendInternalMedicalLetter", "ConsultationId=300&PatientId=300&LetterContent=x"));
            Assert.Contains("Please fill in the required fields.", Post("SendInternalMedicalLetter", "ConsultationId=300&PatientId=300&ToDoctorId=2"));
            // A document that isn't made is no success.
            Assert.Contains("\"success\":false", Post("SendMedicalDocument", "docType=SendMedicalConclusions&PatientId=300&ConsultationId=300&LetterContent=Walk", Customers.NoDoctor));
            // Without a doctor account, the internal letter and the plain letter are no success
            // either.
            Assert.Contains("\"success\":false", Post("SendInternalMedicalLetter", "PatientId=300&ToDoctorId=2&LetterContent=Please see her", Customers.NoDoctor));
            Assert.Contains("\"success\":false", Post("SendMedicalLetter", "PatientId=300&Diagnosis=Check&LetterContent=From the file", Customers.NoDoctor));
            // Consultation 301 belongs to the other doctor, and the refusal names him.
            Assert.Contains("Only Victor Other can do this.", Post("SendMedicalTreatment", "ConsultationId=301&PatientId=300&MedicalTreatment=Aspirin"));

            var form = Post("GetMedicalDocQuestionnaireForCustomer", "questionnaireId=305&customerId=300&onlineNutritionistId=1");
            // The questionnaire form pre-selects the patient's consultation 300 and names her.
            Assert.Contains("Consultation 300 (selected): #300 on", form);
            Assert.Contains("For: Maria Popescu", form);
            // Report 303 is editable, with the saved answer pre-filled. Report 300 is flagged not
            // editable, and a guest gets an empty result with Success false.
            Assert.Contains("<textarea name=\"question_304\">Mild murmur</textarea>", Post("GetMedicalReportByQuestionnaireId", "questionnaireId=303"));
            Assert.Contains("\"IsEditable\":false", Post("GetMedicalReportByQuestionnaireId", "questionnaireId=300"));
            Assert.Contains("{\"Result\":\"\",\"Success\":false}", Post("GetMedicalReportByQuestionnaireId", "questionnaireId=303", Customers.Guest));
        }

        [Fact]
        public void Questionnaire_answers_and_recurrences()
        {
            var answers = Post("SpecialtyDoctorQuestionnaireAnswers", "questionnaireResponseHeaderId=300");
            Assert.Contains("<dt>Do you have chest pain?</dt><dd>Sometimes, on the stairs</dd>", answers);
            // Both routes must give the same HTML for consultation 300.
            Assert.Equal(answers, Post("SpecialtyDoctorQuestionnaireAnswersByConsultationId", "consultationId=300&customerId=300"));
            // Returns one question's answers across the repeated fillings of a recurrent
            // questionnaire, here "Badly" and "Well".
            var recurrent = Post("GetRecurrentQuestionnaireAnswersForQuestion", "questionnaireId=302&sectionId=301&questionId=302&customerId=300");
            Assert.Contains(": Badly</li>", recurrent);
            Assert.Contains(": Well</li>", recurrent);
            Assert.Contains("<li>Average systolic pressure</li>", Post("ViewUnassignedRecurrentQuestionnaire", "questionnaireHeaderId=303"));
            // Type 1 with day 1 is the recurrence the patient file shows as "Weekly Monday". Type
            // 2 with day 15 shows as "Monthly 15" below.
            Assert.Contains("\"success\":true,\"questionnaireId\":302,\"questionnaireName\":\"Weekly wellbeing\",\"type\":1,\"day\":1", site.Get("Medical/Patients/GetQuestionnaireRecurrence?recurrenceId=300"));

            // The answers only to the patient's doctors.
            foreach (var request in new[] { "SpecialtyDoctorQuestionnaireAnswersByConsultationId?consultationId=300&customerId=300", "SpecialtyDoctorQuestionnaireAnswers?questionnaireResponseHeaderId=300",
                "GetRecurrentQuestionnaireAnswersForQuestion?questionnaireId=302&sectionId=301&questionId=302&customerId=300" })
                Assert.Equal(HttpStatusCode.Unauthorized, Send(request.Split('?')[0], request.Split('?')[1], UnrelatedDoctor).StatusCode);
        }

        [Fact]
        public void An_unassigned_specialty_questionnaire_becomes_assigned()
        {
            // Consultation 302 is doctor 1's pending one, so the questionnaire can be assigned to
            // it. Id 0 still renders as "#0".
            Assert.Contains("Main specialist: Ana Doctor (you), can be assigned", Post("UnassignedSpecialtyDoctorQuestionnaire", "questionnaireHeaderId=300&consultationId=302"));
            Assert.Contains("for consultation #0", Post("UnassignedSpecialtyDoctorQuestionnaire", "questionnaireHeaderId=300&consultationId=0"));
            // Consultation 301 is the other doctor's, so assigning to it is refused.
            Assert.Contains("The consultation is not yours.", Post("AssignSpecialtyDoctorQuestionnaireToConsultation", "questionnaireHeaderId=300&consultationId=301"));
            Assert.Contains("\"Success\":true", Post("AssignSpecialtyDoctorQuestionnaireToConsultation", "questionnaireHeaderId=300&consultationId=302"));
            // Depends on the assignment just above. A second assignment to the same consultation
            // is refused.
            Assert.Contains("already assigned to this consultation", Post("AssignSpecialtyDoctorQuestionnaireToConsultation", "questionnaireHeaderId=300&consultationId=302"));
        }

        [Fact]
        public void A_recurrence_is_assigned_once_and_read_back()
        {
            // The recurrence runs from one week to 97 days from today.
            var dates = "&FromDate=" + DateTime.Today.AddDays(7).ToString("yyyy-MM-dd") + "&ToDate=" + DateTime.Today.AddDays(97).ToString("yyyy-MM-dd");
            // Day 9 is refused for type 1, the weekly type.
            Assert.Contains("Choose a valid day.", Post("AssignRecurrence", "CustomerId=300&DoctorId=1&QuestionnaireId=303&RecurrenceType=1&RecurrenceDay=9" + dates));
            // The other doctor cannot assign the recurrence for doctor 1.
            Assert.Contains("No such doctor.", Post("AssignRecurrence", "CustomerId=300&DoctorId=1&QuestionnaireId=303&RecurrenceType=2&RecurrenceDay=15" + dates, OtherDoctor));
            var assigned = Post("AssignRecurrence", "CustomerId=300&DoctorId=1&QuestionnaireId=303&RecurrenceType=2&RecurrenceDay=15" + dates);
            Assert.Contains("The recurrence was assigned.", assigned);
            // Once assigned, the returned HTML no longer carries questionnaire 303 as a
            // data-questionnaire entry.
            Assert.DoesNotContain("data-questionnaire=\"303\"", assigned);
            // Takes the new recurrence id from the data-recurrence attribute of its list entry, to
            // read it back.
            var id = Regex.Match(assigned, "data-recurrence=\"(\\d+)\">Monthly blood pressure diary: Monthly 15").Groups[1].Value;
            Assert.Contains("\"questionnaireId\":303,\"questionnaireName\":\"Monthly blood pressure diary\",\"type\":2,\"day\":15", site.Get("Medical/Patients/GetQuestionnaireRecurrence?recurrenceId=" + id));
            // Repeating the same assignment after it has succeeded is refused.
            Assert.Contains("already assigned to the patient", Post("AssignRecurrence", "CustomerId=300&DoctorId=1&QuestionnaireId=303&RecurrenceType=2&RecurrenceDay=15" + dates));
        }

        [Fact]
        public void Sharing_a_patient_opens_the_file_to_the_other_doctor()
        {
            // Before the share, the other doctor is redirected away from Elena's file, and the
            // status is 302 Found.
            Assert.Equal(HttpStatusCode.Found, site.Send("Medical/Patients/ViewCustomerFile?customerid=302", OtherDoctor).StatusCode);
            // An empty message makes the share invalid.
            Assert.Contains("Please fill in the required fields.", Post("SharePatientToDoctor", "sharingDoctorId=1&patientId=302&shareToDoctorId=2&shareMsg="));
            // The other doctor cannot share as doctor 1, so the file stays closed to him.
            Assert.Contains("An error occurred, please try again.", Post("SharePatientToDoctor", "sharingDoctorId=1&patientId=302&shareToDoctorId=2&shareMsg=Let me in", OtherDoctor));
            Assert.Equal(HttpStatusCode.Found, site.Send("Medical/Patients/ViewCustomerFile?customerid=302", OtherDoctor).StatusCode);
            // Shared to doctor id 2, after which the file opens for customer 5, so the share
            // targets that doctor's practitioner id rather than his customer id.
            Assert.Contains("\"Success\":true", Post("SharePatientToDoctor", "sharingDoctorId=1&patientId=302&shareToDoctorId=2&shareMsg=Please review her ECG"));

            Assert.Contains("Elena Grup", site.Get("Medical/Patients/ViewCustomerFile?customerid=302", OtherDoctor));
            var list = site.Get("Medical/Patients/Index", OtherDoctor);
            Assert.Contains("Ana Doctor</td>", list);
            // The share date in the list is compared with today's UTC date in dd/MM/yyyy.
            Assert.Contains("<td>" + DateTime.UtcNow.ToString("dd/MM/yyyy") + "</td>", list);
            Assert.Contains("Please review her ECG", list);
        }

        [Fact]
        public void Asking_a_patient_to_update_and_downloading_a_file()
        {
            Assert.Contains("\"Success\":true", Post("SendMessageAskCustomerToUpdate", "toCustomerId=300&title=Update&body=Please update your questionnaire"));
            // A customer without a doctor account gets Success false rather than an error status.
            Assert.Contains("\"Success\":false", Post("SendMessageAskCustomerToUpdate", "toCustomerId=300&title=Update&body=x", Customers.NoDoctor));

            // File 300 is served with its stored name and type.
            var file = site.Send("Medical/Patients/DownloadCustomerFile/300", Customers.Doctor);
            Assert.Equal("application/pdf", file.Content.Headers.ContentType.MediaType);
            Assert.Equal("ecg.pdf", file.Content.Headers.ContentDisposition.FileName);
            Assert.StartsWith("%PDF-1.4", file.Content.ReadAsStringAsync().Result);
            // File 303 has no name, so it is served as octet-stream and named after its id, e.g.
            // "303.bin".
            var unnamed = site.Send("Medical/Patients/DownloadCustomerFile/303", Customers.Doctor);
            Assert.Equal("application/octet-stream", unnamed.Content.Headers.ContentType.MediaType);
            Assert.Equal("303.bin", unnamed.Content.Headers.ContentDisposition.FileName);
            // A guest is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send("Medical/Patients/DownloadCustomerFile/300", Customers.Guest).StatusCode);
        }
    }
}
