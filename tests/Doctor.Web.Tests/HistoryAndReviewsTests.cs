/*
 * Requests the Medical area's connection history and doctor reviews pages through the shared site
 * fixture and matches text in the returned HTML against seeded data. The idd query value picks the
 * period: 0 today, 1 week, 2 month, 3 all. Connection 5, another doctor's, never appears. Access
 * is checked as well: a logged-in customer who is no doctor is redirected to /, and a guest gets
 * 401.
 */
using System;
using System.Net;
using Xunit;

namespace Doctor.Web.Tests
{
    [Collection("site")]
    public class HistoryAndReviewsTests
    {
        private readonly Site site;

        public HistoryAndReviewsTests(Site site) => this.site = site;

        [Fact]
        public void History_lists_the_doctors_connections_of_the_chosen_period()
        {
            // Data: connection 1 now, 2 yesterday, 3 twenty days ago, 4 four hundred days ago, 5 another doctor's.
            var today = site.Get("Medical/History/Index?idd=0");
            Assert.Contains("Connections: Today", today);
            Assert.Contains("Connection 1<", today);
            Assert.DoesNotContain("Connection 2<", today);
            Assert.DoesNotContain("Connection 5<", today);
            // A period value outside 0 to 3 still gives a page that lists today's connection.
            Assert.Contains("Connection 1<", site.Get("Medical/History/Index?idd=7"));

            var month = site.Get("Medical/History/Index?idd=2");
            Assert.Contains("Connections: Month", month);
            // Month means the calendar month, so yesterday's connection is expected only when
            // yesterday falls in the same month as today; on the first day of a month it must be
            // absent.
            Assert.Equal(DateTime.Today.AddDays(-1).Month == DateTime.Today.Month, month.Contains("Connection 2<"));
            Assert.DoesNotContain("Connection 4<", month);

            var week = site.Get("Medical/History/Index?idd=1");
            Assert.Contains("Connections: Week", week);
            Assert.Contains("Connection 1<", week);
            // Twenty days ago lies outside any week, whatever weekday today is.
            Assert.DoesNotContain("Connection 3<", week);

            var all = site.Get("Medical/History/Index?idd=3");
            Assert.Contains("Connections: Older", all);
            foreach (var id in new[] { 1, 2, 3, 4 }) Assert.Contains("Connection " + id + "<", all);
            Assert.DoesNotContain("Connection 5<", all);
        }

        [Fact]
        public void Connection_shows_its_messages_only_to_its_doctor()
        {
            var page = site.Get("Medical/History/Connection/1");
            Assert.Contains("Paul Patient: Good morning, doctor.", page);
            Assert.Contains("Ana Doctor: Good morning, how is the knee?", page);

            // Another doctor's connection and a request with no id both end in the same redirect
            // to the home page.
            foreach (var path in new[] { "Medical/History/Connection/5", "Medical/History/Connection" })
            {
                var response = site.Send(path, Customers.Doctor);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/", response.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void Reviews_show_the_sum_and_count_of_the_overall_ratings()
        {
            var page = site.Get("Medical/DoctorReviews/Index");
            // The seeded data has two reviews, and 9 is the sum of their overall ratings, not
            // their average.
            Assert.Contains("Overall rating: <span id=\"overall\">9</span>, reviews: <span id=\"count\">2</span>", page);
            Assert.Contains("05/03/2026", page);
            Assert.Contains("Paul Patient", page);
            Assert.Contains("verified", page);
        }

        [Fact]
        public void Only_an_active_doctor_reaches_the_pages()
        {
            foreach (var path in new[] { "Medical/History/Index", "Medical/History/Connection/1", "Medical/DoctorReviews/Index" })
            {
                var response = site.Send(path, Customers.NoDoctor);
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/", response.Headers.Location.OriginalString);
            }
            // A guest who is not logged in gets 401 instead of the redirect that logged-in
            // customers get.
            Assert.Equal(HttpStatusCode.Unauthorized, site.Send("Medical/History/Index", Customers.Guest).StatusCode);
        }
    }
}
