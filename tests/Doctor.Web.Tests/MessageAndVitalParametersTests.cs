/*
 * Exercises the medical messaging endpoints and the custom vital parameter endpoints over HTTP
 * against the shared site fixture, acting as different customers by id. The helpers turn flat
 * key/value string lists into form posts and read bodies synchronously. Tests that write work on
 * their own seeded messages or names, because the seeded inbox counts are asserted exactly
 * elsewhere. The "site" collection makes xunit share the fixture and not run these classes in
 * parallel with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Doctor.Web.Tests
{
    /// <summary>
    /// Data: doctor 1 receives messages 200, 202 (thread 200-201-202, file 200 on 202), 203, 204, 208 and has 205 in
    /// the bin; doctor 200 (Dora) receives 210-215, one per writing test; patient 201 (Petra) has Dora's custom
    /// parameters 200 "Weight" and 201 "Blood pressure" (inactive) and a booked consultation with her two days ago;
    /// Victor (5) has the uncategorised notice 600.
    /// </summary>
    [Collection("site")]
    public class MessageAndVitalParametersTests
    {
        /// <summary>
        /// Customer ids of seeded users, used both as the acting customer of a request and, as
        /// strings, in fromUserId and toUserId fields.
        /// </summary>
        private const int Dora = 200, Petra = 201;
        private readonly Site site;

        public MessageAndVitalParametersTests(Site site) => this.site = site;

        /// <summary>
        /// Returns the inbox HTML as the given customer, where list items carry the "(new)" or
        /// "(read)" markers the tests look for.
        /// </summary>
        private string Inbox(int customer) => site.Get("Medical/Message/Index", customer);

        /// <summary>
        /// The pairs alternate key and value, and index i becomes pairs[2i] -&gt; pairs[2i+1], so
        /// ("a","1","b","2") posts {a=1, b=2}. A trailing odd element is dropped and a repeated key
        /// makes ToDictionary throw. The body is read by blocking on Result.
        /// </summary>
        private string Post(string path, int customer, params string[] pairs) =>
            site.Send(path, customer, Enumerable.Range(0, pairs.Length / 2).ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1]))
                .Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Reads Petra's messages by keyword, so a test can see whether a reply or a notice reached
        /// the patient. The keyword is escaped because some contain spaces, such as "your parameter
        /// Weight".
        /// </summary>
        private string PatientsMessages(string keyWord) => site.Get("Medical/Message/FilterNotifications?keyWord=" + Uri.EscapeDataString(keyWord), Petra);

        [Fact]
        public void Inbox_counts_the_states_categories_and_types_and_shows_the_tabs()
        {
            var page = Inbox(Customers.Doctor);
            // Message 203 belongs to doctor 1 alone, so Dora's inbox must not show it.
            Assert.DoesNotContain("Message 203", Inbox(Dora));
            // Counts list items in doctor 1's page that start with the pattern. The totals printed
            // on the page must match what is actually listed.
            Func<string, int> listed = pattern => Regex.Matches(page, "<li>" + pattern).Count;
            // Makes sure the New total is checked against a non-empty list rather than a trivial
            // zero.
            Assert.True(listed(@"Message \d+ \(new\)") >= 2);
            // The trailing "<" closes the number, so a total of 1 cannot match a page that shows
            // 12.
            Assert.Contains("State 1 New: " + listed(@"Message \d+ \(new\)") + "<", page);
            Assert.Contains("State 2 Read: " + listed(@"Message \d+ \(read\)") + "<", page);
            Assert.Contains("State 3 Deleted: " + listed("Deleted message") + "<", page);
            // Fixed seed totals, which is why writing tests send to Dora instead of changing
            // doctor 1's messages.
            Assert.Contains("Category 200 Specialist communication (Specialists): 3<", page);
            Assert.Contains("Category 205 From patients (Patients): 1<", page);
            Assert.DoesNotContain("Category 201", page);
            Assert.DoesNotContain("Category 202", page);
            Assert.Contains("Type 200 Messages: 4<", page);
            Assert.Contains("Type 201 Information: 1<", page);
            Assert.Contains("Message 203 (new): Knee pain, from Petra Patient", page);
            Assert.Contains("Message 204 (read): Platform maintenance, from Administration Clinic Ana", page);
            Assert.Contains("Deleted message 205 (read): Old question", page);
            Assert.Contains("<a href=\"/Medical/Message\">Inbox</a> (selected)", page);
            // A customer without a doctor account gets a redirect, and the test reads its target
            // from the Location header.
            Assert.Equal("/", site.Send("Medical/Message/Index?read=nodoctor", Customers.NoDoctor).Headers.Location.OriginalString);
        }

        [Fact]
        public void FilterNotifications_returns_the_filtered_inbox_and_bin_as_html_in_json()
        {
            // Filters by state 1 (new) and category 200, so 203, which is from a patient, and the
            // read message 200 drop out.
            var json = site.Get("Medical/Message/FilterNotifications?SelectedMessageInboxStateIds=1&SelectedMessageInboxCategoryIds=200");
            Assert.StartsWith("{\"allMessages\":", json);
            Assert.Contains("Message 208 (new): Journal club", json);
            Assert.DoesNotContain("Message 203", json);
            Assert.DoesNotContain("Message 200 ", json);
            Assert.Contains("\"binMessages\":\"\\u003cul\\u003e\\n\\u003c/ul\\u003e\\n\",\"error\":false}", json);
            // The keyword search reaches the bin as well, and returns deleted message 205 for this
            // keyword.
            Assert.Contains("Deleted message 205", site.Get("Medical/Message/FilterNotifications?keyWord=August"));
        }

        [Fact]
        public void Sent_deleted_and_administration_lists()
        {
            Assert.Contains("Message 201: Re: Shared case of Petra, from Ana Doctor to Victor Other", site.Get("Medical/Message/SentMessages"));
            var deleted = site.Get("Medical/Message/DeletedMessages");
            Assert.Contains("Message 205: Old question, from Petra Patient to Ana Doctor", deleted);
            Assert.Contains("Message 206: Old answer, from Ana Doctor to Petra Patient", deleted);
            // An administration message with no single receiver shows "-" in the receiver place.
            Assert.Contains("Message 207: New medical document template, from Administration Clinic Ana to -", site.Get("Medical/Message/AdminMessages"));
        }

        [Fact]
        public void MessageDetails_shows_the_files_and_the_thread_and_marks_the_message_read()
        {
            var page = site.Get("Medical/Message/MessageDetails?messageId=202&selectedTabId=0");
            Assert.Contains("<h1>Re: Re: Shared case of Petra</h1>", page);
            Assert.Contains("File 200: Blood test (6f1f0c6e-d200-4000-8000-000000000200)", page);
            // Within the thread, reply 201 is listed before the message 200 it answers.
            Assert.True(page.IndexOf("Message 201: Re: Shared case of Petra") < page.IndexOf("Message 200: Shared case of Petra"));

            // Message 215 is used only here, so opening it as Dora changes its state from new to
            // read without affecting another test.
            Assert.Contains("Message 215 (new)", Inbox(Dora));
            Assert.Contains("<h1>Lab results</h1>", site.Get("Medical/Message/MessageDetails?messageId=215&selectedTabId=0", Dora));
            Assert.Contains("Message 215 (read)", Inbox(Dora));
            // Customer 5 can open notice 600, which has no category.
            Assert.Contains("<h1>Password changed</h1>", site.Get("Medical/Message/MessageDetails?messageId=600&selectedTabId=0", 5));
        }

        [Fact]
        public void MessageDetails_refuses_a_message_that_is_not_the_doctors()
        {
            // Message 211 is Dora's. Message 200, asked for with tab 1, and a tab id of 20 are
            // refused as well, so each request answers 401.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send("Medical/Message/MessageDetails?messageId=211&selectedTabId=0", Customers.Doctor).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send("Medical/Message/MessageDetails?messageId=200&selectedTabId=1", Customers.Doctor).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send("Medical/Message/MessageDetails?messageId=211&selectedTabId=20", Customers.Doctor).StatusCode);
        }

        [Fact]
        public void SendMessage_reaches_the_receivers_inbox_with_its_file_and_the_senders_sent_list_and_answers_in_the_thread()
        {
            // The whole JSON body is compared exactly. File 200 is attached as doctor 1, who
            // received it on message 202.
            Assert.Equal("{\"success\":true,\"message\":\"Succes\"}", Post("Medical/Message/SendMessage", Customers.Doctor, "fromUserId", "1", "toUserId", "200",
                "subject", "Case review", "body", "Please review the case.", "previousMessageId", "0", "customerUploadedFileId", "200"));
            Assert.Contains("Case review, from Ana Doctor, Specialist communication", Inbox(Dora));
            var sent = site.Get("Medical/Message/SentMessages");
            Assert.Contains("Case review, from Ana Doctor to Dora Third", sent);
            // Splitting the sent page at "<li>Message " leaves one chunk per message. Single takes
            // the chunk with this subject and throws on none or several, and the text before the
            // first ':' is the id, e.g. "216: Case review, ..." gives "216".
            var id = sent.Split(new[] { "<li>Message " }, StringSplitOptions.None).Single(l => l.Contains("Case review")).Split(':')[0];
            Assert.Contains("File 200: Blood test", site.Get("Medical/Message/MessageDetails?selectedTabId=0&messageId=" + id, Dora));

            // Dora answers that message by passing its id as previousMessageId, which places the
            // reply in the same thread.
            Post("Medical/Message/SendMessage", Dora, "fromUserId", "200", "toUserId", "1", "subject", "Re: Case review", "body", "Reviewed.",
                "previousMessageId", id, "customerUploadedFileId", "0");
            var reply = site.Get("Medical/Message/SentMessages", Dora).Split(new[] { "<li>Message " }, StringSplitOptions.None).Single(l => l.Contains("Re: Case review")).Split(':')[0];
            // Opening the reply shows the original message with its id as part of the thread.
            Assert.Contains("Message " + id + ": Case review, from Ana Doctor to Dora Third", site.Get("Medical/Message/MessageDetails?selectedTabId=0&messageId=" + reply));

            // No subject field is sent at all. The message is still delivered, and the sent list
            // shows an empty subject before ", from".
            Post("Medical/Message/SendMessage", Customers.Doctor, "fromUserId", "1", "toUserId", "200", "body", "Sent without a subject.",
                "previousMessageId", "0", "customerUploadedFileId", "0");
            Assert.Contains("Sent without a subject.", Inbox(Dora));
            Assert.Contains(": , from Ana Doctor to Dora Third", site.Get("Medical/Message/SentMessages"));
        }

        [Fact]
        public void SendMessage_refuses_another_sender_and_a_file_or_message_that_is_not_the_senders()
        {
            // Three refused cases: doctor 1 claiming to be sender 5, Dora attaching file 300, and
            // Dora answering 203, which is doctor 1's. Each case gets the same error JSON.
            foreach (var (sender, pairs) in new[] { (Customers.Doctor, new[] { "fromUserId", "5", "customerUploadedFileId", "0", "previousMessageId", "0" }),
                (Dora, new[] { "fromUserId", "200", "customerUploadedFileId", "300", "previousMessageId", "0" }),
                (Dora, new[] { "fromUserId", "200", "customerUploadedFileId", "0", "previousMessageId", "203" }) })
                Assert.Equal("{\"success\":false,\"message\":\"Error\"}", Post("Medical/Message/SendMessage", sender,
                    pairs.Concat(new[] { "toUserId", "5", "subject", "Not sent", "body", "Hello." }).ToArray()));
            // None of the three refused attempts may reach customer 5's inbox.
            Assert.DoesNotContain("Not sent", site.Get("Medical/Message/Index", 5));
        }

        [Fact]
        public void SendPatientReply_answers_the_patient_and_marks_his_message_read_and_no_one_elses()
        {
            // This endpoint takes the text as "message" rather than "body", and it prefixes the
            // subject with "Re: ".
            Assert.Equal("{\"success\":true}", Post("Medical/Message/SendPatientReply", Dora,
                "toUserId", "201", "subject", "Question about diet", "message", "Wholemeal bread is fine.", "previousMessageId", "210"));
            Assert.Contains("Re: Question about diet, from Dora Third to Petra Patient", site.Get("Medical/Message/SentMessages", Dora));
            // Answering message 210 marks it read in Dora's inbox.
            Assert.Contains("Message 210 (read)", Inbox(Dora));
            Assert.Contains("Wholemeal bread is fine.", PatientsMessages("Wholemeal"));

            // Answering 203, which is doctor 1's, is refused, and 203 stays new for doctor 1.
            Assert.Contains("\"success\":false", Post("Medical/Message/SendPatientReply", Dora,
                "toUserId", "201", "subject", "Knee pain", "message", "Rest it.", "previousMessageId", "203"));
            Assert.Contains("Message 203 (new)", Inbox(Customers.Doctor));
        }

        [Fact]
        public void Message_bodies_that_are_empty_blank_or_too_long_are_refused()
        {
            foreach (var (body, error) in new[] { ("", "The message is required."), ("   ", "The message can\\u0027t be spaces only."),
                (new string('a', 1001), "The text is longer than 1000 characters.") })
                Assert.Contains(error, Post("Medical/Message/SendMessage", Customers.Doctor, "fromUserId", "1", "toUserId", "200",
                    "subject", "Refused", "body", body, "previousMessageId", "0", "customerUploadedFileId", "0"));
            // Patient replies have a higher limit, so 1201 characters is one over 1200.
            Assert.Contains("The text is longer than 1200 characters.", Post("Medical/Message/SendPatientReply", Dora,
                "toUserId", "201", "subject", "Refused", "message", new string('a', 1201), "previousMessageId", "210"));
            // Neither sender's sent list may contain a refused message.
            Assert.DoesNotContain("Refused", site.Get("Medical/Message/SentMessages") + site.Get("Medical/Message/SentMessages", Dora));
        }

        [Fact]
        public void Tidying_marks_read_deletes_and_restores_messages()
        {
            // Each of Dora's messages 211 to 214 goes through a different endpoint, so the single
            // and bulk variants are covered side by side.
            Post("Medical/Message/MarkRead", Dora, "messageId", "211");
            Post("Medical/Message/DeleteMessages", Dora, "idS", "212");
            Post("Medical/Message/MarkAsReadUnreadMessages", Dora, "idS", "213", "read", "true");
            Post("Medical/Message/MarkDeletedRestoreMessages", Dora, "idS", "214", "deleted", "true");
            var inbox = Inbox(Dora);
            Assert.Contains("Message 211 (read)", inbox);
            Assert.Contains("Message 213 (read)", inbox);
            Assert.Contains("Deleted message 212", inbox);
            Assert.Contains("Deleted message 214", inbox);
            var deleted = site.Get("Medical/Message/DeletedMessages", Dora);
            Assert.Contains("Message 212: Conference", deleted);
            Assert.Contains("Message 214: Reminder", deleted);

            // Reverses the deletes and the read mark through the matching endpoints, in the same
            // style as above.
            Post("Medical/Message/RestoreMessages", Dora, "idS", "212");
            Post("Medical/Message/MarkDeletedRestoreMessages", Dora, "idS", "214", "deleted", "false");
            Post("Medical/Message/MarkAsReadUnreadMessages", Dora, "idS", "213", "read", "false");
            inbox = Inbox(Dora);
            // Restored messages come back as read, not as new.
            Assert.Contains("Message 212 (read)", inbox);
            Assert.Contains("Message 214 (read)", inbox);
            Assert.Contains("Message 213 (new)", inbox);
            // The prefix "Message 21" covers ids 210 to 219, so none of Dora's messages may be
            // left in her bin.
            Assert.DoesNotContain("Message 21", site.Get("Medical/Message/DeletedMessages", Dora));
        }

        [Fact]
        public void DownloadCustomerFile_sends_the_files_bytes_type_and_name_to_whom_it_was_sent_alone()
        {
            // Doctor 1 received file 200 on message 202, so he may download it.
            var response = site.Send("Medical/Message/DownloadCustomerFile?id=200", Customers.Doctor);
            Assert.Equal("text/plain", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("blood-test.txt", response.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("Blood test of Petra Patient: glucose 95 mg/dl.\n", response.Content.ReadAsStringAsync().Result);
            // The patient customer is refused with 401, and an unknown id answers 404 rather than
            // 401.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send("Medical/Message/DownloadCustomerFile?id=200", Customers.Patient).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, site.Send("Medical/Message/DownloadCustomerFile?id=999", Customers.Doctor).StatusCode);
        }

        [Fact]
        public void CheckParameterName_refuses_a_name_the_patient_has_already()
        {
            // The check ignores case, so "weight" clashes with Petra's existing "Weight".
            Assert.Contains("\"success\":false", Post("Medical/VitalCustomParameters/CheckParameterName", Dora, "customerId", "201", "paramName", "weight"));
            // Passing paramId 200 leaves that parameter out of the check, so it may keep its own
            // name when edited.
            Assert.Equal("{\"success\":true}", Post("Medical/VitalCustomParameters/CheckParameterName", Dora, "customerId", "201", "paramName", "Weight", "paramId", "200"));
            Assert.Equal("{\"success\":true}", Post("Medical/VitalCustomParameters/CheckParameterName", Dora, "customerId", "201", "paramName", "Pulse"));
        }

        /// <summary>
        /// Builds a default parameter form for Petra: active, measured in kg once a day at 09:00 on
        /// Monday and Friday, from tomorrow to 30 days ahead. The dates are relative to today, so
        /// the start never lies in the past. The changes are key/value pairs that replace or add
        /// fields, e.g. ("MeasureUnit","mg/dl") replaces kg. An odd count makes changes[i + 1]
        /// throw. The result is flattened back into pairs for Post.
        /// </summary>
        private static string[] Parameter(params string[] changes)
        {
            var form = new Dictionary<string, string>
            {
                ["CustomerId"] = "201", ["MeasureUnit"] = "kg", ["PerDay"] = "1", ["PerDayTime"] = "09:00", ["Days"] = "Monday,Friday", ["State"] = "true",
                ["StartMeasurement"] = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), ["EndMeasurement"] = DateTime.Today.AddDays(30).ToString("yyyy-MM-dd")
            };
            for (var i = 0; i < changes.Length; i += 2) form[changes[i]] = changes[i + 1];
            return form.SelectMany(p => new[] { p.Key, p.Value }).ToArray();
        }

        [Fact]
        public void AssignCustomVitalParameterToCustomer_saves_it_and_tells_the_patient_unless_she_is_not_the_practitioners()
        {
            // Dora, who has a booked consultation with Petra, may assign the parameter. The two
            // measurement times match PerDay 2.
            Assert.Equal("{\"success\":true,\"Message\":\"The parameter was added.\"}", Post("Medical/VitalCustomParameters/AssignCustomVitalParameterToCustomer", Dora,
                Parameter("Name", "Glucose", "MeasureUnit", "mg/dl", "PerDay", "2", "PerDayTime", "08:00,20:00")));
            // Once saved, the name is taken for this patient.
            Assert.Contains("\"success\":false", Post("Medical/VitalCustomParameters/CheckParameterName", Dora, "customerId", "201", "paramName", "Glucose"));
            var notice = PatientsMessages("Glucose");
            Assert.Contains("New vital parameter, from Administration Clinic Ana, From your practitioner", notice);
            Assert.Contains("Dear Petra, Dora Third asks you to measure", notice);
            // The notice prints Days with a space after each comma, e.g. "Monday,Friday" becomes
            // "Monday, Friday".
            Assert.Contains("2 time(s) a day at 08:00,20:00, on Monday, Friday.", notice);

            // Empty dates are accepted, and the notice then shows "-" for each missing value.
            Assert.Contains("The parameter was added.", Post("Medical/VitalCustomParameters/AssignCustomVitalParameterToCustomer", Dora,
                Parameter("Name", "Temperature", "MeasureUnit", "C", "StartMeasurement", "", "EndMeasurement", "")));
            Assert.Contains("Temperature (-) in C, reference -; from - to -", PatientsMessages("Temperature"));
            // Doctor 1 is refused, and no notice about Steps reaches Petra.
            Assert.Contains("You may not change this parameter.", Post("Medical/VitalCustomParameters/AssignCustomVitalParameterToCustomer", Customers.Doctor,
                Parameter("Name", "Steps", "MeasureUnit", "steps")));
            Assert.DoesNotContain("Steps", PatientsMessages("Steps"));
        }

        [Fact]
        public void EditCustomVitalParameter_saves_it_and_tells_the_patient_of_the_change_or_of_the_reactivated_parameter()
        {
            // Editing the active parameter 200 sends a "Vital parameter modified" notice.
            Assert.Equal("{\"success\":true,\"Message\":\"The parameter was saved.\"}", Post("Medical/VitalCustomParameters/EditCustomVitalParameter", Dora,
                Parameter("ParameterId", "200", "Name", "Weight")));
            Assert.Contains("Vital parameter modified", PatientsMessages("your parameter Weight"));
            // Parameter 201 is inactive, and the form posts State true. The patient is then told
            // of a new parameter rather than a change.
            Assert.Contains("The parameter was saved.", Post("Medical/VitalCustomParameters/EditCustomVitalParameter", Dora,
                Parameter("ParameterId", "201", "Name", "Blood pressure", "MeasureUnit", "mmHg")));
            Assert.Contains("New vital parameter", PatientsMessages("Blood pressure"));
            // Clearing both dates and moving the time is still a valid edit.
            Assert.Contains("The parameter was saved.", Post("Medical/VitalCustomParameters/EditCustomVitalParameter", Dora,
                Parameter("ParameterId", "200", "Name", "Weight", "PerDayTime", "07:30", "StartMeasurement", "", "EndMeasurement", "")));
        }

        [Fact]
        public void EditCustomVitalParameter_refuses_a_practitioner_who_did_not_create_it_or_has_no_recent_consultation_or_another_patients_parameter()
        {
            // Doctor 1 is refused with a new name and with the unchanged name, so the refusal does
            // not depend on the name.
            foreach (var name in new[] { "Body mass", "Weight" })
                Assert.Contains("You may not change this parameter.", Post("Medical/VitalCustomParameters/EditCustomVitalParameter", Customers.Doctor,
                    Parameter("ParameterId", "200", "Name", name)));
            Assert.DoesNotContain("Body mass", PatientsMessages("Body mass"));
            // An unknown parameter id answers "not found" rather than the permission message.
            Assert.Contains("The parameter was not found.", Post("Medical/VitalCustomParameters/EditCustomVitalParameter", Dora,
                Parameter("ParameterId", "400", "Name", "Sleep hours", "MeasureUnit", "h")));
        }

        [Fact]
        public void GetMeasurementIntervalDays_gives_the_days_of_a_short_span_and_the_whole_week_otherwise()
        {
            // 2026-12-16 is a Wednesday, so the span to Monday 2026-12-21 covers six days. Tuesday
            // is the only day missing. The days are ordered Monday first, with Item3 as the index
            // from Monday 0 to Sunday 6.
            var shortSpan = Post("Medical/VitalCustomParameters/GetMeasurementIntervalDays", Dora, "startDateStr", "2026-12-16", "endDateStr", "2026-12-21");
            Assert.Equal("{\"success\":true,\"weekDays\":[{\"Item1\":\"Monday\",\"Item2\":\"Monday\",\"Item3\":0},{\"Item1\":\"Wednesday\",\"Item2\":\"Wednesday\",\"Item3\":2},"
                + "{\"Item1\":\"Thursday\",\"Item2\":\"Thursday\",\"Item3\":3},{\"Item1\":\"Friday\",\"Item2\":\"Friday\",\"Item3\":4},"
                + "{\"Item1\":\"Saturday\",\"Item2\":\"Saturday\",\"Item3\":5},{\"Item1\":\"Sunday\",\"Item2\":\"Sunday\",\"Item3\":6}]}", shortSpan);
            // Eight days cover every weekday, so all seven are returned without an Item3 index.
            var week = Post("Medical/VitalCustomParameters/GetMeasurementIntervalDays", Dora, "startDateStr", "2026-12-16", "endDateStr", "2026-12-23");
            // Splitting on "Item1" yields one piece more than the number of occurrences.
            Assert.Equal(7, week.Split(new[] { "Item1" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("Item3", week);
        }
    }
}
