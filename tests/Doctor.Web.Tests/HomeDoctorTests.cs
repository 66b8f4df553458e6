/*
 * Exercises the HomeDoctor controller of the Medical area through the shared site fixture, acting
 * as seeded customers: the doctor Hana, her patient Oscar, the specialist Mihai, and the fixture's
 * own accounts. Page actions return HTML, which is searched for expected fragments. Post sends a
 * form, requires 200 and parses the JSON answer. Day and ToMonday turn offsets from today into the
 * date strings and week bounds that the actions expect. Several tests change the data: they plan
 * availability, remove messages, cancel consultations, delete downloads and change an online
 * status, each on its own day offsets or ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Doctor.Web.Tests
{
    [Collection("site")]
    public class HomeDoctorTests
    {
        private const string Area = "Medical/HomeDoctor/";
        /// <summary>Data: the doctor Hana (customer 102), her patient Oscar (103) and the specialist Mihai (104).</summary>
        private const int Doctor = 102, Patient = 103, Specialist = 104;
        private readonly Site site;

        public HomeDoctorTests(Site site) => this.site = site;

        /// <summary>
        /// The default customer is Hana (102). A non-200 answer fails the test before parsing, and
        /// the body must be a JSON object.
        /// </summary>
        private JObject Post(string action, Dictionary<string, string> form, int customer = Doctor)
        {
            var response = site.Send(Area + action, customer, form);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// Uses the invariant culture so that the date separators come out exactly as the format
        /// says on any machine; the default dd/MM/yyyy is the form format the actions parse.
        /// </summary>
        private static string Day(int days, string format = "dd/MM/yyyy") => DateTime.Today.AddDays(days).ToString(format, CultureInfo.InvariantCulture);

        /// <summary>Days from today to the Monday of the current week (Sunday ends the week).</summary>
        private static int ToMonday => -(((int)DateTime.Today.DayOfWeek + 6) % 7);

        [Fact]
        public void Waiting_room_shows_todays_and_upcoming_consultations_messages_and_the_layout_parts()
        {
            // Data: consultation 100 today 09:00 (physical, Clinic Central, a file, one finished questionnaire),
            // 101 a group consultation in two days with Maria and the specialist Mihai; Oscar's supervisor is Lena.
            var page = site.Get(Area + "Index", Doctor);
            // Each fragment is a table cell of consultation 100 or 101. "(done)" marks the
            // finished questionnaire, and the group consultation lists its patients in one cell.
            Assert.Contains("<td>Chest pain</td>", page);
            Assert.Contains("<td>Physical</td>", page);
            Assert.Contains("<td>Clinic Central</td>", page);
            Assert.Contains("<td>Lena Legal</td>", page);
            Assert.Contains("<td>Heart questionnaire (done)</td>", page);
            Assert.Contains("<td>Maria Group, Oscar Patient</td>", page);
            Assert.Contains("<td>Mihai Second</td>", page);
            // The upcoming consultation's date is printed with dashes, unlike the slashes of the
            // form dates.
            Assert.Contains("<td>" + Day(2, "dd-MM-yyyy") + "</td>", page);
            Assert.Contains("Message 100 from Oscar Patient (103)", page);
            Assert.Contains("id=\"reports-warning\"", page);
            // Layout parts rendered into the page: header links, the site-relative logo, the
            // favicon, the admin link, the language list, the top and doctor menus, and a footer
            // topic.
            foreach (var part in new[] { "id=\"header-links\"", "<img src=\"/Content/logo.png\"", "<link rel=\"shortcut icon\" href=\"/Content/Images/Thumbs/0000100.png\"", ">Administration<", "<li>Romana</li>", "id=\"top-menu\"", "id=\"top-doctor-menu\"", "id=\"doctor-mobile-menu\"", "<li>About us</li>" })
                Assert.Contains(part, page);
            // The fixture's Customers.Doctor account sees the same page without the Administration
            // link, so the link depends on the account.
            Assert.DoesNotContain(">Administration<", site.Get(Area + "Index", Customers.Doctor));
        }

        [Fact]
        public void Appointments_page_shows_the_lists_and_the_week_that_holds_today()
        {
            var page = site.Get(Area + "Appointments", Doctor);
            var monday = DateTime.Today.AddDays(ToMonday);
            // The week label runs from this week's Monday to the following Sunday; on a Wednesday,
            // for example, it spans today minus 2 to today plus 4.
            Assert.Contains($"<span id=\"week\">{monday:ddd dd} - {monday.AddDays(6):ddd dd}</span>", page);
            Assert.Contains($"<h3>{monday:ddd dd/MM}</h3>", page);
            Assert.Contains($"<h3>{monday.AddDays(6):ddd dd/MM}</h3>", page);
            // A price is shown with its decimals and currency name, and the 30-minute slot length
            // is an option.
            Assert.Contains("<td>50.5 Euro</td>", page);
            Assert.Contains("<td>Paid</td>", page);
            Assert.Contains("<option value=\"30\">30 min</option>", page);
            // A disabled location stays in the list, marked as such.
            Assert.Contains("Clinic North (disabled)", page);

            var list = site.Get(Area + "AppointmentsList", Doctor);
            // The list prints a duration as unpadded hours, minutes and seconds, so 25 minutes
            // reads 0:25:0.
            Assert.Contains("<td>0:25:0</td>", list);
            Assert.Contains("<td>Chest pain</td>", list);
        }

        [Fact]
        public void Day_and_week_calendars_show_the_booked_consultations()
        {
            var day = Post("AppointmentsForDate", new Dictionary<string, string> { ["date"] = Day(0) });
            // The day view writes the slot length as "30 minutes", whereas the week view below
            // writes only "30".
            Assert.Contains("Consultation 100: Oscar Patient, 09:00-10:00, 30 minutes, Physical(Clinic Central)", (string)day["appointmentsHtml"]);

            // A Sunday belongs to the week that ends with it.
            var week = Post("AppointmentsForWeek", new Dictionary<string, string> { ["date"] = Day(ToMonday + 6) });
            var content = (string)week["content"];
            // The week HTML starts with Monday, so a Sunday date gives the week that began six
            // days before it.
            Assert.StartsWith($"<div class=\"day\"><h3>{DateTime.Today.AddDays(ToMonday):ddd dd/MM}</h3>", content);
            Assert.Contains("Consultation 100: Oscar Patient, 09:00-10:00, 30, Physical(Clinic Central)", content);

            // A day that does not exist in the calendar gives code 2 instead of HTML.
            Assert.Equal(2, (int)Post("AppointmentsForWeek", new Dictionary<string, string> { ["date"] = "31/02/2026" })["code"]);
        }

        [Fact]
        public void Week_navigation_crosses_a_month_end()
        {
            // The next week is the posted date plus seven days. Crossing the year end changes the
            // month name and year in the answer, which also gives the week's span as day names.
            var next = Post("GetNextWeek", new Dictionary<string, string> { ["date"] = "28/12/2026 00:00:00" });
            Assert.Equal("04/01/2027 00:00:00", (string)next["weekStr"]);
            Assert.Equal("January 2027", (string)next["oneMonth"]);
            Assert.Equal("Mon 04 - Sun 10", (string)next["oneWeekString"]);
            // The posted date uses dots and an unpadded hour, so the action accepts more than one
            // date format. The answer's weekUrlParams is year-month-day.
            var previous = Post("GetPreviousWeek", new Dictionary<string, string> { ["date"] = "04.01.2027 0:00:00" });
            Assert.Equal("2026-12-28", (string)previous["weekUrlParams"]);
            // Text that is no date gives success false rather than an error page.
            Assert.False((bool)Post("GetNextWeek", new Dictionary<string, string> { ["date"] = "someday" })["success"]);
        }

        [Fact]
        public void Availability_without_intervals_shows_the_default_slots_of_the_week_that_holds_the_date()
        {
            // Nine weeks ahead has no planned intervals, so the default half-hour slots from 08:00
            // up to the one that ends at 20:00 are listed.
            var day = (string)Post("AvailabilityForDate", new Dictionary<string, string> { ["date"] = Day(63) })["htmlContent"];
            Assert.Contains("<li>08:00-08:30 30 minutes", day);
            Assert.Contains("<li>19:30-20:00 30 minutes", day);

            // 56 days plus ToMonday plus 6 is the Sunday of the week eight weeks after the current
            // one; its HTML must start six days earlier, on that week's Monday, and also hold the
            // Sunday.
            var sunday = 56 + ToMonday + 6;
            var week = Post("AvailabilityForWeek", new Dictionary<string, string> { ["date"] = Day(sunday) });
            Assert.StartsWith($"<div class=\"day\"><h3>{DateTime.Today.AddDays(sunday - 6):ddd dd/MM}</h3>", (string)week["intervalsHtml"]);
            Assert.Contains($"<h3>{DateTime.Today.AddDays(sunday):ddd dd/MM}</h3>", (string)week["intervalsHtml"]);
            Assert.Contains("name=\"SelectedAvailabilityId\"", (string)week["timesHtml"]);
        }

        /// <summary>
        /// Posts a plan for one day, from fromHour:00 to toHour:toMinute, in 30-minute slots with
        /// the given availability id. startTime is appended to the start date only.
        /// </summary>
        private JObject Plan(int days, string startTime, int availability, int fromHour, int toHour, int toMinute) =>
            Post("PlanAvailabilityForDate", new Dictionary<string, string>
            {
                ["startDate"] = Day(days) + " " + startTime, ["endDate"] = Day(days), ["SelectedAvailabilityId"] = availability.ToString(),
                ["StartFromHour"] = fromHour.ToString(), ["StartFromMinute"] = "0", ["StartToHour"] = toHour.ToString(), ["StartToMinute"] = toMinute.ToString(),
                ["SelectedTimeSlotDurationId"] = "30",
            });

        [Fact]
        public void A_planned_availability_is_shown_by_a_later_request()
        {
            // 10:00 to 12:00 meets no booking, so count is 0 and the day shows four half-hour
            // slots. The end is not a slot start, so 12:00-12:30 is not planned.
            var plan = Plan(14, "10:00:00", 10, 10, 12, 0);
            Assert.True((bool)plan["success"]);
            Assert.Equal(0, (int)plan["count"]);
            var day = (string)Post("AvailabilityForDate", new Dictionary<string, string> { ["date"] = Day(14) })["htmlContent"];
            foreach (var slot in new[] { "10:00-10:30", "10:30-11:00", "11:00-11:30", "11:30-12:00" })
                Assert.Contains(slot + " 30 minutes available", day);
            Assert.DoesNotContain("12:00-12:30 30 minutes available", day);
        }

        [Fact]
        public void Planning_checks_booked_intervals_and_the_free_slots_a_course_needs()
        {
            // Data: in 21 days 10:00-10:30 holds an active appointment.
            var busy = Plan(21, "00:00:00", 20, 10, 11, 0);
            // A clash with a booked appointment does not fail the plan: success stays true, count
            // reports the clash and dates lists its day as dd.MM.
            Assert.True((bool)busy["success"]);
            Assert.Equal(1, (int)busy["count"]);
            Assert.Equal(Day(21, "dd.MM"), (string)busy["dates"][0]);

            // Data: in 28 days 10:00-10:30 is switched off, 10:30-11:30 free; the shortest course takes two slots.
            Assert.True((bool)Plan(28, "00:00:00", 10, 10, 10, 30)["success"]);
            // The start is 11:00 and the end 10:00, which is refused with a message.
            Assert.Equal("The start must come before the end.", (string)Plan(35, "00:00:00", 10, 11, 10, 0)["message"]);

            // Data: in 42 days the day's last slot, 19:30-20:00, holds an active appointment.
            Assert.Equal(1, (int)Plan(42, "00:00:00", 30, 19, 20, 0)["count"]);
            // Data: in 49 days the day's first slot, 08:30-09:00, is free and 09:00-09:30 switched off.
            Assert.True((bool)Plan(49, "00:00:00", 10, 9, 9, 30)["success"]);
        }

        [Fact]
        public void Messages_to_the_patients_come_only_from_the_main_doctor()
        {
            // The form refers to consultation 101, whose main doctor is Hana. Mihai, the
            // specialist of that consultation, and the fixture's non-doctor get the same refusal
            // naming her.
            var form = new Dictionary<string, string> { ["toCustomerId"] = Patient.ToString(), ["title"] = "Results", ["body"] = "Please bring them.", ["consultationId"] = "101" };
            Assert.True((bool)Post("SendMessageToCustomer", form)["result"]);
            Assert.Equal("Only Hana Doctor can write to the patients.", (string)Post("SendMessageToCustomer", form, Specialist)["message"]);
            Assert.Equal("Only Hana Doctor can write to the patients.", (string)Post("SendMessageToCustomer", form, Customers.NoDoctor)["message"]);
            // A title of only a space counts as empty.
            form["title"] = " ";
            Assert.Equal("Fill in the title and the message.", (string)Post("SendMessageToCustomer", form)["message"]);
        }

        [Fact]
        public void A_patient_message_removed_from_the_waiting_room_leaves_the_list()
        {
            // Mihai cannot remove message 100. After Hana removes 101, the answer's data holds the
            // list that is left, and an unknown id gives result false.
            Assert.Contains("Message 100 from Oscar Patient", (string)Post("GetPatientMessages", new Dictionary<string, string> { ["customerId"] = Doctor.ToString() })["data"]);
            Assert.False((bool)Post("RemovePatientMessageFromWaitingRoom", new Dictionary<string, string> { ["idMessage"] = "100", ["doctorCustomerId"] = Specialist.ToString() }, Specialist)["result"]);
            var left = (string)Post("RemovePatientMessageFromWaitingRoom", new Dictionary<string, string> { ["idMessage"] = "101", ["doctorCustomerId"] = Doctor.ToString() })["data"];
            Assert.DoesNotContain("Message 101", left);
            Assert.Contains("Message 100", left);
            Assert.False((bool)Post("RemovePatientMessageFromWaitingRoom", new Dictionary<string, string> { ["idMessage"] = "999", ["doctorCustomerId"] = Doctor.ToString() })["result"]);
        }

        [Fact]
        public void Only_a_consultation_to_be_confirmed_can_be_cancelled()
        {
            // Consultation 103 awaits confirmation. After one cancellation it no longer does, so a
            // second try is refused and the waiting room stops listing it. Consultation 100, not
            // awaiting confirmation, is refused as well.
            var form = new Dictionary<string, string> { ["consultationId"] = "103", ["body"] = "The doctor is away." };
            Assert.Equal("Only an active specialist can cancel.", (string)Post("CancelConsultationFromWaitingRoom", form, Customers.NoDoctor)["message"]);
            Assert.True((bool)Post("CancelConsultationFromWaitingRoom", form)["success"]);
            Assert.Equal("This consultation cannot be cancelled.", (string)Post("CancelConsultationFromWaitingRoom", form)["message"]);
            Assert.DoesNotContain("<td>103</td>", site.Get(Area + "Index", Doctor));

            form["consultationId"] = "100";
            Assert.Equal("This consultation cannot be cancelled.", (string)Post("CancelConsultationFromWaitingRoom", form)["message"]);
        }

        [Fact]
        public void A_consultation_file_needs_a_plain_title_and_an_existing_download()
        {
            var form = new Dictionary<string, string> { ["toUserId"] = Patient.ToString(), ["consultationId"] = "100", ["fileTitle"] = "Lab results", ["fileMessage"] = "See page 2", ["downloadId"] = "101" };
            Assert.True((bool)Post("SendConsultationFile", form)["result"]);
            // The same form sent by the fixture's Customers.Doctor account instead of Hana gives
            // result false.
            Assert.False((bool)Post("SendConsultationFile", form, Customers.Doctor)["result"]);
            form["fileTitle"] = "Lab/results";
            // A slash in the title is refused, and the message begins with a fixed text followed
            // by the characters that are not allowed.
            Assert.StartsWith("The title may not hold these characters:", (string)Post("SendConsultationFile", form)["message"]);
            form["fileTitle"] = "Lab";
            form["downloadId"] = "999";
            // An unknown download id is answered as if no file was chosen.
            Assert.Equal("Choose a file.", (string)Post("SendConsultationFile", form)["message"]);

            // The non-doctor cannot delete download 102. Hana deletes it once, and a second delete
            // finds nothing and gives false.
            Assert.False((bool)Post("DeleteDownload", new Dictionary<string, string> { ["downloadId"] = "102" }, Customers.NoDoctor)["result"]);
            Assert.True((bool)Post("DeleteDownload", new Dictionary<string, string> { ["downloadId"] = "102" })["result"]);
            Assert.False((bool)Post("DeleteDownload", new Dictionary<string, string> { ["downloadId"] = "102" })["result"]);
        }

        [Fact]
        public void Name_searches_answer_id_and_name()
        {
            // The raw body is a JSON array of Id and Value pairs. Matching ignores case, since
            // "mih" finds Mihai and "OSCAR" finds Oscar.
            Assert.Equal("[{\"Id\":104,\"Value\":\"Mihai Second\"}]", site.Get(Area + "GetAllDoctorsByName?term=mih", Doctor));
            Assert.Equal("[{\"Id\":103,\"Value\":\"Oscar Patient\"}]", site.Get(Area + "GetAllCustomersByName?term=OSCAR", Doctor));
        }

        [Fact]
        public void A_changed_online_status_shows_in_the_top_menu()
        {
            // Status 20 is shown as Busy in the top menu that another doctor's page renders; the
            // non-doctor's change is refused.
            Assert.True((bool)Post("ChangeOnlineStatus", new Dictionary<string, string> { ["statusId"] = "20" }, Specialist)["success"]);
            Assert.Contains("<li>Mihai Second: Busy</li>", site.Get(Area + "AppointmentsList", Doctor));
            Assert.False((bool)Post("ChangeOnlineStatus", new Dictionary<string, string> { ["statusId"] = "20" }, Customers.NoDoctor)["success"]);
        }

        [Fact]
        public void Guests_and_customers_who_are_no_doctors_are_turned_away()
        {
            // Page actions redirect a logged-in non-doctor to / and answer a guest 401. The JSON
            // calendar actions answer the non-doctor with success false instead.
            foreach (var action in new[] { "Index", "Appointments", "AppointmentsList" })
            {
                var response = site.Send(Area + action, Customers.NoDoctor);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/", response.Headers.Location.OriginalString);
                Assert.Equal(HttpStatusCode.Unauthorized, site.Send(Area + action, Customers.Guest).StatusCode);
            }
            foreach (var action in new[] { "AvailabilityForDate", "AvailabilityForWeek", "AppointmentsForDate", "AppointmentsForWeek" })
                Assert.False((bool)Post(action, new Dictionary<string, string> { ["date"] = Day(0) }, Customers.NoDoctor)["success"]);
        }
    }
}
