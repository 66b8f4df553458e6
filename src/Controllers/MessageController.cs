/*
 * Serves the message inbox of logged-in customers, chiefly specialists. Pages list received, sent,
 * deleted and admin messages, and Ajax endpoints send messages and replies, flip read and deleted
 * flags, and stream attached files. Before touching a message or file, actions read the current
 * customer from the work context and compare it with the message's sender and recipient ids. Two
 * PrepareMessagesInboxModelList overloads and PrepareMessageInboxModel turn message entities into
 * view models with shortened subjects and bodies, resolved sender names and dates in user time.
 * CustomerHasFile is the ownership check used both before a file is attached to a new message and
 * before a download is served.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Doctor.Models.Messages;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Web.Controllers;
using Nop.Web.Models.Message;

namespace Doctor.Controllers
{

    /// <summary>
    /// Keeps no per-request state in fields, only injected services and selector constants, so each
    /// action reads the current customer again from the work context.
    /// </summary>
    public class MessageController : BasePublicController
    {

        #region Properties

        /// <summary>
        /// Services are assigned once in the constructor and only read afterwards; the controller
        /// never replaces them.
        /// </summary>
        private readonly ICustomerService _customerService;
        private readonly IWorkContext _workContext;
        private readonly ISettingService _settingsService;
        private readonly IMessageInboxService _messageInboxService;
        private readonly IDownloadService _downloadService;
        private readonly ILocalizationService _localizationService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IStoreContext _storeContext;
        private readonly IDoctorService _doctorService;
        private readonly LocalizationSettings _localizationSettings;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        private readonly INotificationsHubService _notificationsHubService;

        /// <summary>
        /// Selector values for the int overload of PrepareMessagesInboxModelList; any value not
        /// matched by its switch makes that method return null.
        /// </summary>
        private const int ALL_MESSAGES = 1;
        private const int SENT_MESSAGES = 3;
        private const int DELETED_MESSAGES = 4;
        private const int ADMIN_MESSAGES = 5;
        #endregion

        #region Constructor

        public MessageController
        (
            ICustomerService customerService,
            IWorkContext workContext,
            ISettingService settingsService,
            IMessageInboxService messagesInboxService,
            IDownloadService downloadService,
            ILocalizationService localizationService,
            IWorkflowMessageService workflowMessageService,
            IDateTimeHelper dateTimeHelper,
            IStoreContext storeContext,
            IDoctorService doctorService,
            LocalizationSettings localizationSettings,
            IOnlineNutritionistService onlineNutritionistService,
            INotificationsHubService notificationsHubService
        )
        {
            _customerService = customerService;
            _workContext = workContext;
            _settingsService = settingsService;
            _messageInboxService = messagesInboxService;
            _downloadService = downloadService;
            _localizationService = localizationService;
            _workflowMessageService = workflowMessageService;
            _dateTimeHelper = dateTimeHelper;
            _storeContext = storeContext;
            _doctorService = doctorService;
            _localizationSettings = localizationSettings;
            _onlineNutritionistService = onlineNutritionistService;
            _notificationsHubService = notificationsHubService;
        }

        #endregion


        #region Notifications

        [Authorize]
        [OutputCache(NoStore = true, Duration = 0)]
        public ActionResult Index()
        {
            // Only customers with an online nutritionist record may open this inbox; everyone else
            // is sent to the home page of the root area.
            bool IsSpecialist = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id) != null;
            if (!IsSpecialist)
            {
                return RedirectToAction("Index", "Home", new { area = "" });
            }

            // Builds one state entry per MessageInboxState member, labelled by looking up the enum
            // description as a resource key; the counts are filled in further down.
            var model = new MessageInboxListModel
            {
                AvailableMessageInboxStates = Enum.GetValues(typeof(MessageInboxState))
                    .Cast<MessageInboxState>()
                    .Select(v => new MessageInboxStateModel
                    {
                        Name = _localizationService.GetResource(v.GetDescription()),
                        Id = (int)v
                    }).ToList()
            };

            // Shared-patient and consultation-appointment categories are excluded, along with
            // inactive and patients-only ones, so they get no filter entry or counter on this
            // page.
            var categories = _messageInboxService.GetMessageInboxCategories(true).Where(x => x.Active && !x.PatientsOnly && x.SystemName!= MessageInboxCategoryTypes.SharedPatient.ToString()
                && x.SystemName != MessageInboxCategoryTypes.ConsultationAppointment.ToString());
            foreach (var category in categories)
            {
                // Enum.Parse throws if a category's SystemName has no matching
                // MessageInboxCategoryTypes member, so every category that passes the filter must
                // have one.
                MessageInboxCategoryTypes categoryType = (MessageInboxCategoryTypes)Enum.Parse(typeof(MessageInboxCategoryTypes), category.SystemName);
                // The Administrative category uses its own resource key; every other category is
                // labelled from its enum description. The label is stored in SystemName, while
                // Name keeps the database name.
                var Name = category.SystemName == MessageInboxCategoryTypes.Administrative.ToString() ? _localizationService.GetResource("Messages.Category.Administrative") : _localizationService.GetResource(categoryType.GetDescription());
                model.AvailableMessageInboxCategories.Add(new MessageInboxCategoryModel()
                {
                    Id = category.Id,
                    Name = category.Name,
                    DisplayOrder = category.DisplayOrder,
                    SystemName = Name
                });
            }
            // Category types are listed unfiltered, whatever their active state.
            var categoryTypes = _messageInboxService.GetMessageInboxCategoryTypes();
            foreach (var type in categoryTypes)
                model.AvailableMessageInboxCategoryTypes.Add(new MessageInboxCategoryTypeModel()
                {
                    Id = type.Id,
                    Name = type.Name,
                    DisplayOrder = type.DisplayOrder
                });

            // all messages
            var messages = _messageInboxService.GetMessagesByToUserId(_workContext.CurrentCustomer.Id, false, false);
            // Fills the model's list in place, so the sort on the next line must run after this
            // call.
            PrepareMessagesInboxModelList(model.AllMessagesUnfiltered, messages);
            model.AllMessagesUnfiltered = model.AllMessagesUnfiltered.OrderByDescending(x => x.CreatedOn).ToList();

            // Read and New counts come from the non-deleted received messages fetched above. The
            // Deleted count is set later from the bin search, so each state is counted from the
            // source it belongs to.
            foreach (var state in model.AvailableMessageInboxStates)
            {
                if (state.Id == (int)MessageInboxState.Read)
                    state.NrOfItems = messages.Count(x => x.ReadByReceiver == true);
                if (state.Id == (int)MessageInboxState.New)
                    state.NrOfItems = messages.Count(x => x.ReadByReceiver == false);
            }

            foreach (var category in model.AvailableMessageInboxCategories)
            {
                // Messages with no category id are never counted in any category.
                category.NrOfItems = messages.Count(x => x.MessageInboxCategoryId.HasValue && x.MessageInboxCategoryId == category.Id);
            }


            foreach (var catType in model.AvailableMessageInboxCategoryTypes)
            {
                catType.NrOfItems = messages.Count(x => x.MessageInboxCategoryTypeId.HasValue && x.MessageInboxCategoryTypeId == catType.Id);
            }
            // The bin is a search with the Deleted state as its only filter, without keyword,
            // category or type filters.
            var binMessages = _messageInboxService.SearchMessages(0, _workContext.CurrentCustomer.Id, null, new List<int> { (int)MessageInboxState.Deleted });
            PrepareMessagesInboxModelList(model.BinMessagesUnfiltered, binMessages);
            model.BinMessagesUnfiltered = model.BinMessagesUnfiltered.OrderByDescending(x => x.CreatedOn).ToList();
            foreach (var state in model.AvailableMessageInboxStates)
            {
                if (state.Id == (int)MessageInboxState.Deleted)
                    state.NrOfItems = binMessages.Count;
            }
            return View(model);
        }

        /// <summary>
        /// Returns both the filtered inbox and the filtered bin as rendered HTML inside one JSON
        /// object, so the client can swap both lists from a single response.
        /// </summary>
        public ActionResult FilterNotifications(ICollection<int> SelectedMessageInboxStateIds, ICollection<int> SelectedMessageInboxCategoryIds, ICollection<int> SelectedMessageInboxCategoryTypeIds,string keyWord=null)
        {
            var model = new MessageInboxListModel();



            // Unselected filters arrive as null; replacing them with empty lists keeps the ToArray
            // calls below from throwing.
            if (SelectedMessageInboxStateIds == null)
            {
                SelectedMessageInboxStateIds = new List<int>();
            }
            if (SelectedMessageInboxCategoryIds == null)
            {
                SelectedMessageInboxCategoryIds = new List<int>();
            }
            if (SelectedMessageInboxCategoryTypeIds == null)
            {
                SelectedMessageInboxCategoryTypeIds = new List<int>();
            }

            // Both searches use the same keyword and filter ids. This one passes a trailing false
            // and the bin search below does not, and that argument is what tells the two lists
            // apart.
            var messages = _messageInboxService
                .SearchMessages(0, _workContext.CurrentCustomer.Id, keyWord, SelectedMessageInboxStateIds.ToArray(), SelectedMessageInboxCategoryIds.ToArray(), SelectedMessageInboxCategoryTypeIds.ToArray(), false).ToList();
            PrepareMessagesInboxModelList(model.AllMessagesUnfiltered, messages);
            model.AllMessagesUnfiltered = model.AllMessagesUnfiltered.OrderByDescending(x => x.CreatedOn).ToList();

            
            var binmessages = _messageInboxService.SearchMessages(0, _workContext.CurrentCustomer.Id, keyWord, SelectedMessageInboxStateIds.ToArray(), SelectedMessageInboxCategoryIds.ToArray(), SelectedMessageInboxCategoryTypeIds.ToArray());
            PrepareMessagesInboxModelList(model.BinMessagesUnfiltered, binmessages);
            model.BinMessagesUnfiltered = model.BinMessagesUnfiltered.OrderByDescending(x => x.CreatedOn).ToList();

            var jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Rendered partials can be large, so the serializer's length cap is raised to
            // int.MaxValue. That is also why a ContentResult is built by hand instead of calling
            // Json.
            jsonSerializer.MaxJsonLength = int.MaxValue;
            var jsonResult = new { allMessages = RenderPartialViewToString("FilteredMessagesPartial", model), binMessages = RenderPartialViewToString("FilteredBinMessagesPartial", model), error = false };

            return new ContentResult
            {
                Content = jsonSerializer.Serialize(jsonResult),
                ContentType = "application/json"
            };
        }


        /// <summary>
        /// Rendered only from inside another view. The id is cast straight to the enum, so a value
        /// with no named member passes through as a plain number.
        /// </summary>
        [ChildActionOnly]
        public ActionResult NotificationNavigation(int selectedTabId = 0)
        {

            var model = new SpecialistMessageNavigationModel();
            model.SelectedTab = (SpecialistMessageNavigationTabEnum)selectedTabId;

            return PartialView(model);
        }

        [Authorize]
        public ActionResult SentMessages()
        {
            int customerId = _workContext.CurrentCustomer.Id;
            // The int overload queries by the given customer id; an unrecognised selector would
            // give the view a null model.
            var model = PrepareMessagesInboxModelList(customerId, SENT_MESSAGES);
            return View(model);
        }

        [Authorize]
        public ActionResult DeletedMessages()
        {
            int customerId = _workContext.CurrentCustomer.Id;
            var model = PrepareMessagesInboxModelList(customerId, DELETED_MESSAGES);
            return View(model);
        }

        [Authorize]
        public ActionResult AdminMessages()
        {
            int customerId = _workContext.CurrentCustomer.Id;
            var model = PrepareMessagesInboxModelList(customerId, ADMIN_MESSAGES);
            return View(model);
        }

        #endregion

        #region Ajax
        /// <summary>
        /// Toggles the flag rather than setting it, so two calls return the message to its first
        /// state.
        /// </summary>
        [HttpPost, Authorize]
        public ActionResult MarkRead(int messageId)
        {
            var message = _messageInboxService.GetMessageById(messageId);
            if (message != null)
            {
                // Only the recipient can change the flag. For anyone else UpdateMessage still runs
                // on the unchanged entity and the response still reports success.
                if (message.ToUser == _workContext.CurrentCustomer)
                {
                    message.ReadByReceiver = !message.ReadByReceiver;
                }
                _messageInboxService.UpdateMessage(message);
                return Json(new { success = true, message = "Succes" });
            }
            else
                return Json(new { success = false, message = "Error" });
        }


        /// <summary>
        /// Validation runs in order: empty body, whitespace-only body, length over 1000, and
        /// finally sender and attachment ownership. The first failing check decides the error
        /// returned.
        /// </summary>
        [HttpPost, Authorize]
        public ActionResult SendMessage(int fromUserId, int toUserId, string subject, string body, int previousMessageId, int customerUploadedFileId)
        {
            if (string.IsNullOrEmpty(body))
            {
                return Json(new { success = false, message = _localizationService.GetResource("messagereply.requiredfield.error") });
            }
            else if (string.IsNullOrWhiteSpace(body))
            {
                return Json(new { success = false, message = _localizationService.GetResource("WaitingRoom.SendMessage.Only.Whitespace.error") });
            }
            else if (body.Length > 1000)
            {
                return Json(new { success = false, message = string.Format(_localizationService.GetResource("text.maxlength.exceeded"), 1000) });
            }
            else if (fromUserId != _workContext.CurrentCustomer.Id ||
                (customerUploadedFileId != 0 && !CustomerHasFile(_workContext.CurrentCustomer.Id, x => x.Id == customerUploadedFileId, x => false)))
            {
                return Json(new { success = false, message = "Error" });
            }
            else
            {
                Nop.Core.Domain.Messages.MessageInbox previousMessage = null;
                // A reply is refused when the customer was neither sender nor recipient of the
                // earlier message. If the earlier message is not found, the reply still goes
                // ahead, with no consultation link.
                if (previousMessageId != 0)
                {
                    previousMessage = _messageInboxService.GetMessageById(previousMessageId);
                    if (previousMessage != null && previousMessage.ToUserId != _workContext.CurrentCustomer.Id && previousMessage.FromUserId != _workContext.CurrentCustomer.Id)
                        return Json(new { success = false, message = "Error" });
                }

                // New messages default to the SpecialistCommunication category and the Doctor
                // category type. Either id is null when no row has that system name.
                Nop.Core.Domain.Messages.MessageInbox messageInbox = new Nop.Core.Domain.Messages.MessageInbox()
                {
                    FromUserId = fromUserId,
                    ToUserId = toUserId,
                    Subject = subject,
                    Body = body,
                    CreatedOnUtc = DateTime.UtcNow,
                    ReadByReceiver = false,
                    DeletedByReceiver = false,
                    DeletedBySender = false,
                    PreviousMessageId=previousMessageId > 0 ? previousMessageId : 0,
                    MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.SpecialistCommunication.ToString())?.Id,
                    MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Doctor.ToString())?.Id,
                    ConsultationId= previousMessageId>0 && previousMessage!=null ? previousMessage.ConsultationId:(int?)null


                };
                // A reply inside a consultation-appointment thread stays in that category instead
                // of switching to specialist communication.
                if (previousMessage!=null && previousMessage.MessageInboxCategoryId == _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.ConsultationAppointment.ToString())?.Id)
                {
                    messageInbox.MessageInboxCategoryId= _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.ConsultationAppointment.ToString())?.Id;
                }
                _messageInboxService.InsertMessage(messageInbox);
                // The recipient's live notification counter is updated for every message except
                // consultation-appointment ones. If the consultation-appointment category does not
                // exist, its lookup is null and every message with a category id notifies.
                if (messageInbox.MessageInboxCategoryId != _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.ConsultationAppointment.ToString())?.Id)
                {
                    var reciever = _customerService.GetCustomerById(toUserId);
                    if (reciever != null)
                    {
                        _notificationsHubService.UpdateCustomerNotificationsByType(reciever.CustomerGuid.ToString(), reciever.Id, messageInbox.MessageInboxCategoryTypeId);
                    }
                }

                // The earlier message's category is compared with the id of the category whose
                // system name equals the Doctor member of MessageInboxCategoryTypes. On a match,
                // that message is taken out of the waiting room.
                if (previousMessage != null && previousMessage.MessageInboxCategoryId == _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.Doctor.ToString())?.Id)
                {
                    previousMessage.ShowInWaitingRoom = false;
                    _messageInboxService.UpdateMessage(previousMessage);
                }
                else if (previousMessage != null && previousMessage.MessageInboxCategoryId == _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.SpecialistCommunication.ToString())?.Id)
                {
                    // Replying to a specialist-communication message that belongs to a patient
                    // share stamps the share's end date on the SharedPatient entity and emails the
                    // sharing practitioner.
                    SharedPatient sharedPatient = _messageInboxService.GetSharedPatientByMessageInboxId(previousMessageId);
                    if (sharedPatient != null)
                    {
                        sharedPatient.ShareEndDate = DateTime.UtcNow;
                        var messageLanguage = sharedPatient.SharingPractitioner.Customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                        // The email goes in the sharing practitioner's stored language. If they
                        // have none, the default admin language from localization settings is
                        // used.
                        int notificationLanguage = messageLanguage.HasValue ? messageLanguage.Value : _localizationSettings.DefaultAdminLanguageId;
                        _workflowMessageService.SendSharingPractitionerNotification(sharedPatient.SharingPractitioner, sharedPatient.SharedToPractitioner, sharedPatient.SharedCustomer, notificationLanguage);
                    }
                }

                // The link row needs the new message's Id, so it can only be written after
                // InsertMessage has run.
                if (customerUploadedFileId != 0)
                {
                    CustomerUploadedFileXMessageInbox customerUploadedFileXMessageInbox = new CustomerUploadedFileXMessageInbox()
                    {
                        CustomerUploadedFileId = customerUploadedFileId,
                        MessageInboxId = messageInbox.Id
                    };

                    _customerService.InsertCustomerUploadedFileXMessageInbox(customerUploadedFileXMessageInbox);
                }

                return Json(new { success = true, message = "Succes" });
            }
        }

        /// <summary>
        /// The patient side of a conversation. The limit is 1200 characters here against 1000 in
        /// SendMessage, and the sender is always the logged-in customer rather than a posted id.
        /// </summary>
        [HttpPost, Authorize]
        public ActionResult SendPatientReply(int toUserId, string subject, string message, int previousMessageId)
        {
            if (string.IsNullOrEmpty(message))
            {
                return Json(new { success = false, message = _localizationService.GetResource("messagereply.requiredfield.error") });
            }
            else if (string.IsNullOrWhiteSpace(message))
            {
                return Json(new { success = false, message = _localizationService.GetResource("WaitingRoom.SendMessage.Only.Whitespace.error") });
            }
            else if (message.Length > 1200)
            {
                return Json(new { success = false, message = string.Format(_localizationService.GetResource("text.maxlength.exceeded"), 1200) });
            }
            else
            {
                var previousMessage =
                    _messageInboxService.GetMessageById(previousMessageId);
                // A missing earlier message gives a null ToUserId, which never equals the customer
                // id, so a reply is accepted only to a message that exists and was addressed to
                // the current customer.
                if (previousMessage?.ToUserId != _workContext.CurrentCustomer.Id)
                    return Json(new { success = false, message = "Error" });
                MessageInbox messageInbox = new MessageInbox()
                {
                    FromUserId = _workContext.CurrentCustomer.Id,
                    ToUserId = toUserId,
                    Subject = "Re: " + subject,
                    Body = message,
                    CreatedOnUtc = DateTime.UtcNow,
                    ReadByReceiver = false,
                    DeletedByReceiver = false,
                    DeletedBySender = false,
                    PreviousMessageId = previousMessageId,
                    MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.SpecialistCommunication.ToString())?.Id,
                    MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.Doctor.ToString())?.Id,
                    ConsultationId = previousMessage.ConsultationId
                };
                _messageInboxService.InsertMessage(messageInbox);
                var reciever = _customerService.GetCustomerById(toUserId);
                if (reciever != null)
                {
                    _notificationsHubService.UpdateCustomerNotificationsByType(reciever.CustomerGuid.ToString(), reciever.Id, messageInbox.MessageInboxCategoryTypeId);
                }
                // Answering the earlier message marks it read and removes it from the waiting room
                // in one update.
                previousMessage.ShowInWaitingRoom = false;
                previousMessage.ReadByReceiver = true;
                _messageInboxService.UpdateMessage(previousMessage);

                return Json(new { success = true });
            }
        }


        [HttpPost]
        [Authorize]
        public ActionResult DeleteMessages(int[] idS)
        {
            int customerId = _workContext.CurrentCustomer.Id;
            // The id array, null included, and the customer id go to the service unchanged.
            // Success is reported without checking the outcome.
            _messageInboxService.DeleteMessagesByIds(idS, customerId);
            return Json(new { success = true, message = "Succes" });

        }

        [HttpPost]
        [Authorize]
        public ActionResult RestoreMessages(int[] idS)
        {
            int customerId = _workContext.CurrentCustomer.Id;
            // Same contract as DeleteMessages: the customer id goes along with the ids, and
            // success is reported unconditionally.
            _messageInboxService.RestoreMessagesByIds(idS, customerId);
            return Json(new { success = true, message = "Succes" });
        }

        [HttpPost]
        [Authorize]
        public ActionResult MarkAsReadUnreadMessages(int[] idS, bool read)
        {
            // Only a missing or empty selection is reported as an error.
            if (idS == null || idS.Length == 0)
                return Json(new { success = false, message = "Error" });

            var messages = new List<Nop.Core.Domain.Messages.MessageInbox>();
            foreach (int id in idS)
            {
                Nop.Core.Domain.Messages.MessageInbox message = _messageInboxService.GetMessageById(id);
                // Ids that are not found or not addressed to the current customer are skipped
                // silently, so success can be returned even when nothing was changed.
                if (message?.ToUserId == _workContext.CurrentCustomer.Id)
                    messages.Add(message);
            }

            _messageInboxService.MarkReadUnreadMessagesByIds(messages, read);
            return Json(new { success = true, message = "Succes" });
        }

        [HttpPost]
        [Authorize]
        public ActionResult MarkDeletedRestoreMessages(int[] idS, bool deleted)
        {
            if (idS == null || idS.Length == 0)
                return Json(new { success = false, message = "Error" });

            var messages = new List<Nop.Core.Domain.Messages.MessageInbox>();
            foreach (int id in idS)
            {
                Nop.Core.Domain.Messages.MessageInbox message = _messageInboxService.GetMessageById(id);
                // Only received messages pass this filter; messages the customer sent are not
                // deleted or restored through this action.
                if (message?.ToUserId == _workContext.CurrentCustomer.Id)
                    messages.Add(message);
            }
            int customerId = _workContext.CurrentCustomer.Id;
            _messageInboxService.MarkDeletedRestoredMessagesByIds(messages, deleted, customerId);

            return Json(new { success = true, message = "Succes" });
        }

        [Authorize]
        public ActionResult MessageDetails(int messageId,int selectedTabId,int? relatedToSharedPatientId)
        {
            var message = _messageInboxService.GetMessageById(messageId);
            if (message == null)
                return HttpNotFound();

            //Check if current customer is in conversation
            if (
                (selectedTabId == (int)MessageNavigationEnum.Inbox && message.ToUserId != null && message.ToUserId != _workContext.CurrentCustomer.Id) ||
                (selectedTabId == (int)MessageNavigationEnum.SearchMessage && message.FromUserId != null && message.FromUserId != _workContext.CurrentCustomer.Id) ||
                (((message.FromUserId != null && message.FromUserId != _workContext.CurrentCustomer.Id) || message.FromUserId == null) && message.ToUserId != null && message.ToUserId != _workContext.CurrentCustomer.Id)
                )
            {
                return new HttpUnauthorizedResult();
            }


            // Opening a message marks it read only for its recipient and only once. Unlike
            // MarkRead, it never sets the flag back to unread.
            if (message.ToUser == _workContext.CurrentCustomer && message.ReadByReceiver == false)
            {
                message.ReadByReceiver = true;
                _messageInboxService.UpdateMessage(message);
            }

            var model = PrepareMessageInboxModel(message);
            // The tab id is cast to the enum without checking that a member exists.
            model.SelectedTab = (MessageNavigationEnum)selectedTabId;
            model.RelatedToSharedPatientId = relatedToSharedPatientId;
            return View(model);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Appends to the list the caller passes in instead of returning a new one. Index and
        /// FilterNotifications rely on this and sort the list after the call.
        /// </summary>
        [NonAction]
        public void PrepareMessagesInboxModelList(IList<MessageInboxModel> model, IList<MessageInbox> messages)
        {
            // The fallback sender label is a localized prefix, a space, then the configured owner
            // name. If the setting is missing, the label ends with a space.
            var adminName = _settingsService.GetSettingByKey<string>("generalsettings.owner.name", null);
            var administrationText = _localizationService.GetResource("Account.Administration");
            administrationText = administrationText + " " + adminName;

            foreach (var message in messages)
            {
                // Sender name priority: the customer reloaded by id, then the FromUser navigation,
                // then the administration label for messages with no sender.
                var FromUserName = (message.FromUserId != null && message.FromUser != null) ? message.FromUser.FullName : administrationText;
                if (message.FromUserId != null)
                {
                    var fullName = _customerService.GetCustomerById(message.FromUserId.Value)?.FullName;
                    if (fullName != null)
                    {
                        FromUserName = fullName;
                    }
                }

                // Uses the recipient's Username, unlike the int overload and the detail view,
                // which show FullName.
                var ToUserName = (message.ToUser != null) ? (message.ToUser.Username) : "Unknown";

                var shortbody = "";
                // Body must be non-null because its Length is read. A longer body becomes its
                // first 17 characters plus "...", which is 20 characters; for example, a
                // 25-character body shows 17 of them.
                if (message.Body.Length > 20)
                    shortbody = message.Body.Substring(0, 17) + "...";
                else
                    shortbody = message.Body;


                var messageModel = new MessageInboxModel
                {
                    Id = message.Id,
                    FromUserId = message.FromUserId ?? 0,
                    CategoryName = message.MessageInboxCategoryId!=null? message.MessageInboxCategory.Name:"",
                    FromUserName = FromUserName,
                    ToUserId = message.ToUserId.GetValueOrDefault(),
                    ToUserName = ToUserName,
                    Subject = (message.Subject?.Length > 40) ? (message.Subject.Substring(0, 40) + "...") : message.Subject,
                    Body = message.Body,
                    ShortBody = shortbody,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(message.CreatedOnUtc, DateTimeKind.Utc),
                    ReadByReceiver = message.ReadByReceiver,
                    DeletedByCurrentCustomer = (message.DeletedByReceiver == true && message.ToUser == _workContext.CurrentCustomer) || (message.DeletedBySender == true && message.FromUser == _workContext.CurrentCustomer)
                };
                model.Add(messageModel);
            }
        }

        /// <summary>
        /// Picks a message source from the selector constants and maps it like the list overload
        /// above. For every source except admin messages, the given customer id sets whose messages
        /// are read.
        /// </summary>
        [NonAction]
        public List<MessageInboxModel> PrepareMessagesInboxModelList(int customerId, int messagesType)
        {
            List<MessageInbox> messages;
            switch (messagesType)
            {
                case ALL_MESSAGES:
                    messages = _messageInboxService.GetMessagesByToUserId(customerId, false, false);
                    break;
                case SENT_MESSAGES:
                    messages = _messageInboxService.GetMessagesByFromUserId(customerId, false, false);
                    break;
                // Deleted messages merge received and sent ones, with the same true flag passed to
                // both queries, then sort newest first by UTC creation time.
                case DELETED_MESSAGES:
                    messages = _messageInboxService.GetMessagesByToUserId(customerId, true, false);
                    messages.AddRange(_messageInboxService.GetMessagesByFromUserId(customerId, true, false));
                    messages = messages.OrderByDescending(x => x.CreatedOnUtc).ToList();
                    break;
                case ADMIN_MESSAGES:
                    // Admin messages depend only on the current customer's registration date, not
                    // on customerId, so they cover notices created since that customer joined.
                    messages = _messageInboxService.GetNewMedicalDocumentForAllNutritionistsMessages(_workContext.CurrentCustomer.CreatedOnUtc);
                    break;
                default:
                    return null;
            }

            var adminName = _settingsService.GetSettingByKey<string>("generalsettings.owner.name", null);
            // Same label scheme as the list overload, but with the
            // Notifications.Category.Administration resource key instead of
            // Account.Administration.
            var administrationText = _localizationService.GetResource("Notifications.Category.Administration");
            administrationText = administrationText + " " + adminName;

            var model = new List<MessageInboxModel>();
            foreach (var message in messages)
            {
                var FromUserName = (message.FromUserId != null && message.FromUser != null) ? message.FromUser.FullName : administrationText;
                if (message.FromUserId != null)
                {
                    var fullName = _customerService.GetCustomerById(message.FromUserId.Value)?.FullName;
                    if (fullName != null)
                    {
                        FromUserName = fullName;
                    }
                }

                // A message with no recipient shows "-" here, where the list overload shows
                // "Unknown".
                var ToUserName = (message.ToUser != null) ? (message.ToUser.FullName) : "-";

                var shortbody = "";
                if (message.Body.Length > 20)
                    shortbody = message.Body.Substring(0, 17) + "...";
                else
                    shortbody = message.Body;


                var messageModel = new MessageInboxModel
                {
                    Id = message.Id,
                    FromUserId = message.FromUserId ?? 0,
                    CategoryName = message.MessageInboxCategoryId != null ? message.MessageInboxCategory.Name : "",
                    FromUserName = FromUserName,
                    ToUserId = message.ToUserId.GetValueOrDefault(),
                    ToUserName = ToUserName,
                    Subject = (message.Subject?.Length > 40) ? (message.Subject.Substring(0, 40) + "...") : message.Subject,
                    Body = message.Body,
                    ShortBody = shortbody,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(message.CreatedOnUtc, DateTimeKind.Utc),
                    ReadByReceiver = message.ReadByReceiver,
                    DeletedByCurrentCustomer = (message.DeletedByReceiver == true && message.ToUser == _workContext.CurrentCustomer) || (message.DeletedBySender == true && message.FromUser == _workContext.CurrentCustomer)
                };
                model.Add(messageModel);
            }

            return model;
        }

        /// <summary>
        /// Serves a file only when a download exists and CustomerHasFile finds it among the
        /// customer's own documents or in any message they sent or received. A missing download
        /// gives 404 and a file the customer may not see gives 401.
        /// </summary>
        [Authorize]
        public ActionResult DownloadCustomerFile(int id)
        {

            Download download = _downloadService.GetDownloadById(id);
            if (download == null)
                return HttpNotFound();
            if (!CustomerHasFile(_workContext.CurrentCustomer.Id, x => x.DownloadId == id, x => x.DownloadId == id))
                return new HttpUnauthorizedResult();

            // A blank filename falls back to the download id, and the stored extension is always
            // appended. For example, download 12 with extension ".pdf" and no name is served as
            // "12.pdf".
            string downloadName = !String.IsNullOrWhiteSpace(download.Filename) ? download.Filename : download.Id.ToString();

            // A generic binary type is used when none is stored, so the browser downloads the file
            // rather than displaying it.
            string contentType = !String.IsNullOrWhiteSpace(download.ContentType) ? download.ContentType : "application/octet-stream";

            return File(download.DownloadBinary, contentType, downloadName + download.Extension);
        }

        /// <summary>
        /// Builds the full view of one message: untruncated subject, both kinds of attached files,
        /// and the earlier messages of its thread, each with their own attachments.
        /// </summary>
        [NonAction]
        public MessageInboxModel PrepareMessageInboxModel(MessageInbox message)
        {
            var administrationText = _localizationService.GetResource("Notifications.Category.Administration");
            var adminName = _settingsService.GetSettingByKey<string>("generalsettings.owner.name", null);
            administrationText = administrationText + " " + adminName;

            var FromUserName = (message.FromUserId != null && message.FromUser != null) ? message.FromUser.FullName : administrationText;
            // With no recipient, the view shows the current customer as the recipient.
            var ToUserName = (message.ToUser != null) ? (message.ToUser.FullName) : _workContext.CurrentCustomer.FullName;

            // The thread is loaded before the model is built; its entries are converted after the
            // message's own attachments.
            var previousMessages = _messageInboxService.GetPreviousMessagesByParentMessageId(message);

            var model = new MessageInboxModel
            {
                Id = message.Id,
                FromUserId = message.FromUserId ?? 0,
                CategoryName = message.MessageInboxCategoryId != null ? message.MessageInboxCategory.Name : "",
                FromUserName = FromUserName,
                ToUserId = message.ToUserId.GetValueOrDefault(),
                ToUserName = ToUserName,
                Subject = (message.Subject),
                Body = message.Body,
                CreatedOn = _dateTimeHelper.ConvertToUserTime(message.CreatedOnUtc, DateTimeKind.Utc),
                ReadByReceiver = message.ReadByReceiver,
                DeletedByCurrentCustomer = (message.DeletedByReceiver == true && message.ToUser == _workContext.CurrentCustomer) || (message.DeletedBySender == true && message.FromUser == _workContext.CurrentCustomer),
                CustomerCanReply = message.MessageInboxCategoryId!=null && message.MessageInboxCategory.CustomerCanReply,
                CategoryId = message.MessageInboxCategoryId.GetValueOrDefault(),
                CanBeDeleted = message.MessageInboxCategoryId != _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.SharedPatient.ToString())?.Id && message.ToUserId != null
            };

            // Reply is offered only when the customer has not deleted the message, did not send
            // it, and its category allows customer replies.
            model.CustomerCanReply = !model.DeletedByCurrentCustomer && message.FromUser != _workContext.CurrentCustomer && message.MessageInboxCategoryId != null && message.MessageInboxCategory.CustomerCanReply;

            // Customer-uploaded and consultation files share one ReceivedFiles list and the same
            // model type, so the view cannot tell the two kinds apart.
            var customerUploadedFiles = _customerService.GetCustomerUploadedFileXMessageInboxByMessageInboxId(message.Id)
                .Select(x => x.CustomerUploadedFile);
            if (customerUploadedFiles != null && customerUploadedFiles.Any())
            {
                foreach (var customerUploadedFile in customerUploadedFiles)
                {
                    model.ReceivedFiles.Add(new Nop.Web.Models.Customer.CustomerUploadedFileModel()
                    {
                        Id = customerUploadedFile.Id,
                        CustomerId = customerUploadedFile.CustomerId,
                        DownloadGuid = customerUploadedFile.Download?.DownloadGuid,
                        Title = customerUploadedFile.Title
                    });
                }
            }

            var consultationUploadedFiles = _customerService.GetConsultationUploadedFileXMessageInboxByMessageInboxId(message.Id)
                .Select(x => x.ConsultationUploadedFile);
            if (consultationUploadedFiles != null && consultationUploadedFiles.Any())
            {
                foreach (var consultationUploadedFile in consultationUploadedFiles)
                {
                    model.ReceivedFiles.Add(new Nop.Web.Models.Customer.CustomerUploadedFileModel()
                    {
                        Id = consultationUploadedFile.Id,
                        CustomerId = consultationUploadedFile.CustomerId,
                        DownloadGuid = consultationUploadedFile.Download?.DownloadGuid,
                        Title = consultationUploadedFile.Title
                    });
                }
            }

            // Each earlier message gets a short body, names with the same fallbacks as the list
            // views, and its own attachment lookups, which means two more queries per earlier
            // message.
            if (previousMessages.Any())
            {
                foreach (var previousMessage in previousMessages)
                {
                    var shortbody = "";
                    if (previousMessage.Body.Length > 20)
                        shortbody = previousMessage.Body.Substring(0, 17) + "...";
                    else
                        shortbody = previousMessage.Body;
                    var prevFromUserName = (previousMessage.FromUserId != null && previousMessage.FromUser != null) ? previousMessage.FromUser.FullName : administrationText;
                    // Earlier messages without a recipient show "Unknown", while the main message
                    // falls back to the current customer's name.
                    var prevToUserName = (previousMessage.ToUser != null) ? (previousMessage.ToUser.FullName) : "Unknown";
                    var previousMessageModel = new PreviousMessage()
                    {
                        Id = previousMessage.Id,
                        FromUserId = previousMessage.FromUserId ?? 0,
                        FromUserName = prevFromUserName,
                        ShortBody = shortbody,
                        ToUserId = previousMessage.ToUserId.GetValueOrDefault(),
                        ToUserName = prevToUserName,
                        Subject = previousMessage.Subject,
                        Body = previousMessage.Body,
                        CreatedOn = _dateTimeHelper.ConvertToUserTime(previousMessage.CreatedOnUtc, DateTimeKind.Utc),
                    };
                    var prevMessageCustomerUploadedFiles = _customerService.GetCustomerUploadedFileXMessageInboxByMessageInboxId(previousMessage.Id)
                            .Select(x => x.CustomerUploadedFile);
                    if (prevMessageCustomerUploadedFiles != null && prevMessageCustomerUploadedFiles.Any())
                    {
                        foreach (var customerUploadedFile in prevMessageCustomerUploadedFiles)
                        {
                            previousMessageModel.ReceivedFiles.Add(new Nop.Web.Models.Customer.CustomerUploadedFileModel()
                            {
                                Id = customerUploadedFile.Id,
                                CustomerId = customerUploadedFile.CustomerId,
                                DownloadGuid = customerUploadedFile.Download?.DownloadGuid,
                                Title = customerUploadedFile.Title
                            });
                        }
                    }

                    var prevMessageConsultationUploadedFiles = _customerService.GetConsultationUploadedFileXMessageInboxByMessageInboxId(previousMessage.Id)
                            .Select(x => x.ConsultationUploadedFile);

                    if (prevMessageConsultationUploadedFiles != null && prevMessageConsultationUploadedFiles.Any())
                    {
                        foreach (var consultationUploadedFile in prevMessageConsultationUploadedFiles)
                        {
                            previousMessageModel.ReceivedFiles.Add(new Nop.Web.Models.Customer.CustomerUploadedFileModel()
                            {
                                Id = consultationUploadedFile.Id,
                                CustomerId = consultationUploadedFile.CustomerId,
                                DownloadGuid = consultationUploadedFile.Download?.DownloadGuid,
                                Title = consultationUploadedFile.Title
                            });
                        }
                    }

                    model.PreviousMessages.Add(previousMessageModel);
                }
            }
            return model;
        }

        /// <summary>Whether the customer uploaded the file, or sent or received it with a message.</summary>
        [NonAction]
        public bool CustomerHasFile(int customerId, Func<CustomerUploadedFile, bool> isFile, Func<ConsultationUploadedFile, bool> isConsultationFile)
        {
            // Collects received and sent messages, each fetched with both values of the flag that
            // DeletedMessages sets to true for deleted ones, so attachments remain reachable after
            // the customer deletes a message.
            var messages = _messageInboxService.GetMessagesByToUserId(customerId, false, false)
                .Concat(_messageInboxService.GetMessagesByToUserId(customerId, true, false))
                .Concat(_messageInboxService.GetMessagesByFromUserId(customerId, false, false))
                .Concat(_messageInboxService.GetMessagesByFromUserId(customerId, true, false));
            // Checks the customer's own documents first, then every message's two link tables, and
            // stops at the first match. SendMessage passes a predicate that always returns false
            // for consultation files, so only customer files count there; DownloadCustomerFile
            // matches both kinds by DownloadId.
            return _customerService.GetDocumentByCustomer(customerId, null, false, null).Any(isFile)
                || messages.Any(m => _customerService.GetCustomerUploadedFileXMessageInboxByMessageInboxId(m.Id).Any(x => isFile(x.CustomerUploadedFile))
                    || _customerService.GetConsultationUploadedFileXMessageInboxByMessageInboxId(m.Id).Any(x => isConsultationFile(x.ConsultationUploadedFile)));
        }


        #endregion
    }


}
