/*
 * Builds a patient's vital-parameter listing and consultation history for the signed-in
 * practitioner's pages. VitalParamsListingView creates an empty model, fills it through
 * PrepareCustomerVitalParamsListing and renders it as a partial view. That method puts the
 * customer's custom parameters and every active standard parameter side by side, each with its
 * recorded entries in user time and newest first. When both a consultation id and a practitioner
 * id are given, it also fills a participant drop-down. GetParticipantConsHistory loads the
 * customer's confirmed and completed consultations, turns each into a row through
 * PreparePatientConsultationModel, and returns the rendered table inside a JSON object.
 */
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.VitalParameters;
using Nop.Core.Infrastructure;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Questionnaire;
using Nop.Services.VitalParameters;
using Nop.Web.Controllers;
using Nop.Web.Framework.Themes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Customer = Nop.Core.Domain.Customers.Customer;
using Doctor.Models;
using Nop.Core.Domain.Customers;

namespace Doctor.Controllers
{
    public partial class RoomController : BasePublicController
    {
        #region Constructors

        /// <summary>
        /// Each service and settings object comes from the constructor and is only read afterwards.
        /// </summary>
        private readonly IChatService _chatService;
        private readonly ICustomerService _customerService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IWorkContext _workContext;
        private readonly IDoctorService _doctorService;
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        private readonly ILocalizationService _localizationService;
        private readonly IDownloadService _downloadService;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly IEmailAccountService _emailAccountService;
        private readonly IPdfService _pdfService;
        private readonly ISettingService _settingService;
        private readonly IVitalParametersService _vitalParametersService;
        private readonly IVitalParametersCustomCustomerMapService _vitalParametersCustomCustomerMapService;
        /// <summary>
        /// Entry service used for a custom parameter's latest entry; its list of entries is fetched
        /// through _vitalParameterEntryService, a second field of the same interface type.
        /// </summary>
        private readonly ICustomerVitalParameterEntryService _customerVitalParameterEntryService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly IMessageInboxService _messageInboxService;
        private readonly LocalizationSettings _localizationSettings;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IStoreContext _storeContext;
        private readonly IDocumentsGeneratorHelper _documentsGeneratorHelper;
        private readonly OnlinePractitionerSettings _onlinePractitionerSettings;
        private readonly IPictureService _pictureService;
        private readonly ICacheManager _cacheManager;
        private readonly IThemeContext _themeContext;
        private readonly StoreInformationSettings _storeInformationSettings;
        private readonly IWebHelper _webHelper;
        private readonly CustomerSettings _customerSettings;
        private readonly ICustomerVitalParameterEntryService _vitalParameterEntryService;
        private readonly INotificationsHubService _notificationsHubService;
        private readonly IGenericAttributeService _genericAttributeService;

        /// <summary>
        /// Copies every injected dependency into its read-only field; nothing is checked for null
        /// here.
        /// </summary>
        public RoomController(
            IChatService chatService,
            ICustomerService customerService,
            ICustomerActivityService customerActivityService,
            IWorkContext workContext,
            IDoctorService doctorService,
            IQuestionnaireService questionnaireService,
            IOnlineNutritionistService onlineNutritionistService,
            ILocalizationService localizationService,
            IDownloadService downloadService,
            IQueuedEmailService queuedEmailService,
            EmailAccountSettings emailAccountSettings,
            IEmailAccountService emailAccountService,
            IPdfService pdfService,
            ISettingService settingService,
            IVitalParametersService vitalParametersService,
            IVitalParametersCustomCustomerMapService vitalParametersCustomCustomerMapService,
            ICustomerVitalParameterEntryService customerVitalParameterEntryService,
            IWorkflowMessageService workflowMessageService,
            IMessageInboxService messageInboxService,
            LocalizationSettings localizationSettings,
            IDateTimeHelper dateTimeHelper,
            IStoreContext storeContext,
            IDocumentsGeneratorHelper documentsGeneratorHelper,
            IPictureService pictureService,
            ICacheManager cacheManager,
            IThemeContext themeContext,
            StoreInformationSettings storeInformationSettings,
            IWebHelper webHelper,
            OnlinePractitionerSettings onlinePractitionerSettings,
            CustomerSettings customerSettings,
            ICustomerVitalParameterEntryService vitalParameterEntryService,
            INotificationsHubService notificationsHubService,
            IGenericAttributeService genericAttributeService)
        {
            this._chatService = chatService;
            this._customerService = customerService;
            this._customerActivityService = customerActivityService;
            this._workContext = workContext;
            this._doctorService = doctorService;
            this._questionnaireService = questionnaireService;
            this._onlineNutritionistService = onlineNutritionistService;
            this._localizationService = localizationService;
            this._downloadService = downloadService;
            this._emailAccountSettings = emailAccountSettings;
            this._queuedEmailService = queuedEmailService;
            this._emailAccountService = emailAccountService;
            this._pdfService = pdfService;
            this._settingService = settingService;
            this._vitalParametersService = vitalParametersService;
            this._vitalParametersCustomCustomerMapService = vitalParametersCustomCustomerMapService;
            this._customerVitalParameterEntryService = customerVitalParameterEntryService;
            this._workflowMessageService = workflowMessageService;
            this._messageInboxService = messageInboxService;
            this._localizationSettings = localizationSettings;
            this._dateTimeHelper = dateTimeHelper;
            this._storeContext = storeContext;
            this._documentsGeneratorHelper = documentsGeneratorHelper;
            this._pictureService = pictureService;
            this._cacheManager = cacheManager;
            this._themeContext = themeContext;
            this._storeInformationSettings = storeInformationSettings;
            this._webHelper = webHelper;
            this._onlinePractitionerSettings = onlinePractitionerSettings;
            this._customerSettings = customerSettings;
            this._vitalParameterEntryService = vitalParameterEntryService;
            this._notificationsHubService = notificationsHubService;
            this._genericAttributeService = genericAttributeService;
        }


        #endregion

        /// <summary>
        /// Maps a day of the month to its English ordinal suffix, e.g. 1 gives "st", 22 gives "nd"
        /// and 23 gives "rd". Days 11, 12 and 13 match no case and fall to "th", as do any values
        /// outside 1 to 31.
        /// </summary>
        private string GetDaySuffix(int day)
        {
            switch (day)
            {
                case 1:
                case 21:
                case 31:
                    return "st";
                case 2:
                case 22:
                    return "nd";
                case 3:
                case 23:
                    return "rd";
                default:
                    return "th";
            }
        }

        /// <summary>
        /// Both optional ids default to null, so a call with only customerId skips the consultation
        /// part of the preparation.
        /// </summary>
        public ActionResult VitalParamsListingView(int customerId, int? consId = default, int? onlineNutritionistId = default)
        {
            var model = new VitalParamsListingModel();
            PrepareCustomerVitalParamsListing(customerId, model, consId, onlineNutritionistId);

            return PartialView("../Patients/_VitalParamsListing", model);
        }

        /// <summary>
        /// Fills the given model in place rather than returning a new one, so the caller decides
        /// which view renders it.
        /// </summary>
        public void PrepareCustomerVitalParamsListing(int customerId, VitalParamsListingModel listingModel, int? consId = default, int? onlineNutritionistId = default)
        {
            List<VitalParametersCustomCustomerMap> customParametersForCustomer = _vitalParametersCustomCustomerMapService.GetCustomParametersByCustomerId(customerId);
            List<VitalParametersStandardNomenclator> standardParametersForCustomer = _vitalParametersService.GetActiveStandardParams();

            // Both ids are required; if either is missing, no participant list or consultation
            // flags are set, even when the other id is valid.
            if (consId.HasValue && onlineNutritionistId.HasValue)
            {
                var cons = _doctorService.GetConsultationById(consId.Value);
                if (cons != null)
                {
                    var mainConsParticipant = _customerService.GetCustomerById(cons.CustomerId);
                    // The consultation's own customer goes in first. It is marked selected only
                    // when it matches the ConsultationParticipantId already on the model, because
                    // this method never sets that value.
                    listingModel.ConsultationParticipants.Add(new SelectListItem
                    {
                        Value = mainConsParticipant.Id.ToString(),
                        Text = mainConsParticipant.FullName,
                        Selected = listingModel.ConsultationParticipantId == mainConsParticipant.Id
                    });
                    listingModel.IsGroupConsultation = cons.IsGroupConsultation;
                    listingModel.IsSpecialistsBoard = cons.IsSpecialistsBoard;
                    listingModel.ConsultationMainDoctorId = cons.OnlineNutritionistId;
                    listingModel.ConsultationMainDoctorFullName = cons.OnlineNutritionist.FullName;
                    // Editing from the consultation is allowed only when the requesting
                    // practitioner is the consultation's main practitioner, not just a
                    // participant.
                    listingModel.CanBeEdittedInConsultation = cons.OnlineNutritionistId == onlineNutritionistId;

                    // Participants that carry a practitioner id are skipped, so only customer
                    // participants are offered in the drop-down.
                    foreach (var cp in cons.ConsultationParticipants.Where(x => !x.OnlineNutritionistId.HasValue))
                    {
                        listingModel.ConsultationParticipants.Add(new SelectListItem
                        {
                            Text = cp.Customer.FullName,
                            Value = cp.Customer.Id.ToString(),
                            Selected = listingModel.ConsultationParticipantId == cp.CustomerId
                        });
                    }

                    // Sorting by name before inserting the placeholder keeps the "0" default entry
                    // at the top instead of sorted among the names.
                    listingModel.ConsultationParticipants = listingModel.ConsultationParticipants.OrderBy(x => x.Text).ToList();
                    listingModel.ConsultationParticipants.Insert(0, new SelectListItem { Value = "0", Text = _localizationService.GetResource("Common.SelectList.Options.Default"), Selected = false });
                }
            }
            // One model per custom parameter mapped to this customer, each with its latest entry
            // and its full entry list.
            foreach (var customCustomerMap in customParametersForCustomer)
            {
                // The id is passed as the named customParameterId argument because the map's Id
                // identifies the custom parameter.
                var lastEntry = _customerVitalParameterEntryService.GetLastEntryByCustomerIdAndParameterId(customerId, customParameterId: customCustomerMap.Id);
                CustomerVitalParameterEntryModel lastEntryModel = null;
                // With no recorded entry, LastEntry on the model stays null.
                if(lastEntry != null)
                {
                    lastEntryModel = new CustomerVitalParameterEntryModel
                    {
                        MeasuredAt = _dateTimeHelper.ConvertToUserTime(lastEntry.MeasuredOnUtc, DateTimeKind.Utc),
                        Value = lastEntry.Value,
                    };
                }

                // Entries are looked up by the map's own CustomerId together with the map Id.
                var entries = _vitalParameterEntryService.GetCustomerEntriesForCustomParameterByDateInterval(customCustomerMap.CustomerId, customCustomerMap.Id);
                var entryModels = new List<CustomerVitalParameterEntryModel>();
                foreach (var entry in entries)
                {
                    var entryModel = new CustomerVitalParameterEntryModel
                    {
                        CreatedAt = _dateTimeHelper.ConvertToUserTime(entry.CreatedOnUtc, DateTimeKind.Utc),
                        Details = entry.Details,
                        MeasuredAt = _dateTimeHelper.ConvertToUserTime(entry.MeasuredOnUtc, DateTimeKind.Utc),
                        Normal = entry.Normal,
                        Value = entry.Value,
                        VitalParamName = entry.GetVitalParameterName()
                    };
                    // The file name comes from a lookup in the download service, while the GUID is
                    // read from the entry's Download navigation property.
                    if (entry.DownloadId.HasValue)
                    {
                        var download = _downloadService.GetDownloadById(entry.DownloadId.Value);
                        entryModel.FileName = download.Filename;
                        entryModel.DownloadGuid = entry.Download?.DownloadGuid;
                    }
                    entryModels.Add(entryModel);
                }
                // An empty reference interval is shown as "-". Creation and edit times are
                // converted with DateTimeKind.Local, whereas entry times above are treated as UTC.
                listingModel.CustomerCustomParams.Add(new VitalParametersCustomCustomerMapModel
                {
                    ParameterId = customCustomerMap.Id,
                    Name = customCustomerMap.Name,
                    Description = customCustomerMap.Description,
                    MeasureUnit = customCustomerMap.MeasureUnit,
                    IntervalMin = customCustomerMap.IntervalMin,
                    IntervalMax = customCustomerMap.IntervalMax,
                    ReferenceInterval = string.IsNullOrEmpty(customCustomerMap.ReferenceInterval) ? "-" : customCustomerMap.ReferenceInterval,
                    PerDay = customCustomerMap.PerDay,
                    PerDayTime = _vitalParametersService.ConvertPerDayTimeToUserTime(customCustomerMap.PerDayTime),
                    Days = CommonHelper.TranslateDays(customCustomerMap.Days),
                    DaysEN = customCustomerMap.Days,
                    State = customCustomerMap.State,
                    StartMeasurement = customCustomerMap.StartMeasurement,
                    EndMeasurement = customCustomerMap.EndMeasurement,
                    CreatedAt = _dateTimeHelper.ConvertToUserTime(customCustomerMap.CreatedAt, DateTimeKind.Local),
                    CreatedByName = customCustomerMap.CreatedBy.FullName,
                    CreatedById = customCustomerMap.CreatedById,
                    LastEditedAt = _dateTimeHelper.ConvertToUserTime(customCustomerMap.LastEditedAt, DateTimeKind.Local),
                    LastEditedByName = customCustomerMap.LastEditedBy.FullName,
                    LastEntry = lastEntryModel,
                    ValueType = (VitalParameterValueType)customCustomerMap.ValueType,
                    ParameterEntries = entryModels.OrderByDescending(x => x.CreatedAt).ToList()
                });
            }

            // The list holds all active standard parameters and is not filtered by customer, so
            // every standard parameter appears even when it has no entries.
            foreach (var standardParam in standardParametersForCustomer)
            {
                // Standard parameters have no schedule, so days show as "-", the time of day is
                // empty and the state is always active.
                var standardParamModel = new VitalParametersStandardCustomerMapModel
                {
                    ParameterId = standardParam.Id,
                    CustomerId = customerId,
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
                var entries = _vitalParameterEntryService.GetCustomerEntriesForStandardParameterByDateInterval(customerId, standardParam.Id);
                // ViewBag.ReferenceInterval is overwritten on each pass. After the loop it holds
                // the first entry's interval for the last standard parameter, or null if that
                // parameter has no entries.
                ViewBag.ReferenceInterval = entries.FirstOrDefault()?.GetVitalParameterReferenceInterval();

                var entryModels = new List<CustomerVitalParameterEntryModel>();
                foreach (var entry in entries)
                {
                    // Unlike custom entries, standard entries get no measurement time or
                    // attachment, and Normal is computed by IsValueNormal instead of read from a
                    // stored flag.
                    var entryModel = new CustomerVitalParameterEntryModel
                    {
                        CreatedAt = _dateTimeHelper.ConvertToUserTime(entry.CreatedOnUtc, DateTimeKind.Utc),
                        Details = entry.Details,
                        Value = entry.Value,
                        VitalParamName = entry.GetVitalParameterName(),
                        Normal = entry.IsValueNormal()
                    };

                    entryModels.Add(entryModel);
                }
                // Sorted newest first by creation time, matching the order used for custom
                // parameters.
                standardParamModel.ParameterEntries = entryModels.OrderByDescending(x => x.CreatedAt).ToList();

                listingModel.CustomerStandardParams.Add(standardParamModel);
            }
        }

        /// <summary>
        /// Answers a POST with the consultation history table for one customer, as seen by the
        /// current practitioner.
        /// </summary>
        [HttpPost]
        public ActionResult GetParticipantConsHistory(int customerId)
        {
            var model = new PatientHistoryModel();

            // Only consultations in the Confirmed or Done status are included.
            var cons = _doctorService.GetConsultationsByCustomerId(customerId, new List<ConsultationStatus> { ConsultationStatus.Confirmed, ConsultationStatus.Done });
            ViewBag.ShowPatientQuestionnaires = _customerSettings.ShowPatientQuestionnaires;
            // The table is shown only for positive customer ids; for 0 the lookup still runs but
            // the table is hidden.
            model.DisplayConsHistoryTable = customerId > 0;
            // The practitioner is resolved from the current customer, so the columns and counts
            // below depend on who is signed in.
            var doctor = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);
            // The location column appears only when the practitioner offers a session type whose
            // name equals ConsultationType.OnlineInPerson and has at least one location mapped.
            model.DisplayLocationColumn = doctor.OnlineNutritionistSessionMappings.Any(x => x.OnlineNutritionistSessionType.Name == ConsultationType.OnlineInPerson.ToString()) &&
                doctor.OnlineNutritionistLocationMapping.Any();
            // With no consultations, the list stays empty and both counts keep their default
            // values.
            if (cons.Count > 0)
            {
                foreach (var consultation in cons)
                {
                    var consultationModel = new PatientConsultationModel();
                    // The practitioner and customer id are passed through so each row can be built
                    // for this viewer.
                    PreparePatientConsultationModel(consultation, consultationModel, doctor, customerId);
                    model.Consultations.Add(consultationModel);
                }
                // The two counts split the same list and always add up to cons.Count. For example,
                // 5 consultations with 2 led by this practitioner and 1 joined as a participant
                // give 3 own and 2 other.
                model.OwnConsultationsCount = cons.Count(x => x.OnlineNutritionistId == doctor.Id || x.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == doctor.Id));
                model.OtherConsultationsCount = cons.Count(x => x.OnlineNutritionistId != doctor.Id && !x.ConsultationParticipants.Any(cp => cp.OnlineNutritionistId == doctor.Id));
            }
            // The table is rendered to a string and wrapped in JSON, with status set to true on
            // every path that reaches this line.
            return Json(new { html = RenderPartialViewToString("_PatientConsultationsTable", model), status = true });
        }
    }
}
