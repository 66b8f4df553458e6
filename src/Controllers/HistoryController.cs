/*
 * Lets a registered customer with an active online nutritionist record browse their own chat
 * connections by time period and open one connection with its messages. Both actions check the
 * same gate first, then map the current customer, by GUID and Id, to a chat user through the chat
 * service. That chat user's Id keys every connection lookup, so results are limited to the
 * caller's own connections.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Doctor.Model;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.OnlineNutritionists;

namespace Doctor.Controllers
{
    public class HistoryController : Controller
    {
        private readonly IChatService _chatService;
        private readonly ICustomerService _customerService;
        private readonly IWorkContext _workContext;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        public HistoryController(IChatService chatService, ICustomerService customerService, IWorkContext workContext, IOnlineNutritionistService onlineNutritionistService)
        {
            _chatService = chatService;
            _customerService = customerService;
            _workContext = workContext;
            _onlineNutritionistService = onlineNutritionistService;

        }
        [Authorize]
        public ActionResult Index(int? idd)
        {



            // Besides [Authorize], the customer must be registered and have an active nutritionist
            // record; otherwise the request is sent to the site root.
            if (!_workContext.CurrentCustomer.IsRegistered()) return Redirect("/");
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active) return Redirect("/");
            // Period codes: 0 today, 1 this week, 2 this month, 3 unfiltered; null or any other
            // value falls through to the final branch, which repeats the today filter.
            if (idd == 0)
            {
                var chatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id, true).Id;
                // Comparing day, month and year separately matches connections that started on the
                // current local calendar date.
                var list = _chatService.GetDoctorConnections(chatUserId).Where(x => (x.StartDateTime.Day == DateTime.Now.Day && x.StartDateTime.Month == DateTime.Now.Month && x.StartDateTime.Year == DateTime.Now.Year)).ToList();


                ViewBag.Type = "Today";
                return View(list);
            }
            else if (idd == 1)
            {

                var chatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id, true).Id;
                // A connection matches when it started in the current year and calculateWeekNumber
                // gives the same week for its start date and for today.
                var list = _chatService.GetDoctorConnections(chatUserId).Where(x => x.StartDateTime.Year == DateTime.Now.Year && calculateWeekNumber(x.StartDateTime.DayOfYear, (int)x.StartDateTime.DayOfWeek, x.StartDateTime.Year) == calculateWeekNumber(DateTime.Now.DayOfYear, (int)DateTime.Now.DayOfWeek, DateTime.Now.Year)).ToList();


                ViewBag.Type = "Week";
                return View(list);

            }
            else if (idd == 2)
            {

                var chatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id, true).Id;
                var list = _chatService.GetDoctorConnections(chatUserId).Where(x =>  (x.StartDateTime.Month == DateTime.Now.Month  && x.StartDateTime.Year == DateTime.Now.Year)).ToList();


                ViewBag.Type = "Month";
                return View(list);

            }
            else if (idd == 3)
            {
                var chatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id, true).Id;
                // No date filter applies, so the view gets every connection the service returns.
                var list = _chatService.GetDoctorConnections(chatUserId);


                ViewBag.Type = "Older";
                return View(list);

            }
            else
            {
                var chatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id, true).Id;
                var list = _chatService.GetDoctorConnections(chatUserId).Where(x => x.StartDateTime.Day == DateTime.Now.Day && x.StartDateTime.Month == DateTime.Now.Month && x.StartDateTime.Year == DateTime.Now.Year).ToList();


                ViewBag.Type = "Today";
                return View(list);
            }

        }

        /// <summary>
        /// (dayOfYear + 6) / 7 numbers seven-day blocks from January 1, and the increment shifts
        /// days whose weekday index (Sunday 0) is below January 1's. With January 1 on a Wednesday
        /// (3), that gives Saturday January 4 → 1, Sunday January 5 → 2 and Sunday January 12 → 3,
        /// so weeks run Sunday to Saturday.
        /// </summary>
        private int calculateWeekNumber(int dayOfYear, int dayOfWeek, int year)
        {
            // "1/1/" parses to January 1 whether the current culture orders day before month or
            // after.
            DateTime dt = Convert.ToDateTime("1/1/" + year);
            int jan1WeekDay = (int)dt.DayOfWeek;
            int WeekNumber = (dayOfYear + 6) / 7;


            if (dayOfWeek < jan1WeekDay)
                WeekNumber++;
            return WeekNumber;

        }



        [Authorize]
        public ActionResult Connection(int? id)
        {

            // Same gate as Index.
            if (!_workContext.CurrentCustomer.IsRegistered()) return Redirect("/");
            var onlineNutritionist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            if (onlineNutritionist == null || !onlineNutritionist.Active) return Redirect("/");
            // Without an id there is no connection to show, so the caller goes to the application
            // root.
            if (id == null) return Redirect(Url.Content("~/"));


            var historyId = id.Value;

            var chatUserId = _chatService.GetChatUser(_workContext.CurrentCustomer.CustomerGuid, _workContext.CurrentCustomer.Id, true).Id;
            // A null result means the connection does not belong to this chat user, so its
            // messages are never loaded.
            if (_chatService.GetDoctorChatConnection(historyId, chatUserId) == null) return Redirect(Url.Content("~/"));
            ConnectionHistoryModel model = new ConnectionHistoryModel();
            model.Connection = _chatService.GetDoctorChatConnection(historyId, chatUserId);
            // Messages are fetched by connection id alone, which is safe only after the ownership
            // check above.
            model.Messages = _chatService.GetChatMessageByConnId(historyId);
            return View(model);


        }






    }
}
