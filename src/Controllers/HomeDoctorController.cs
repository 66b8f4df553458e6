/*
 * Turns consultation and message records into view models for a doctor's area. It builds three
 * kinds: consultations booked into one appointment interval, a flat list of consultations, and
 * messages sent by patients. Services and settings come in through the constructor and are kept in
 * readonly fields. The helper methods read the current customer and working currency from the work
 * context, turn status and type enum values into localized strings through their descriptions, and
 * convert stored UTC times to the user's time zone. Several strings carry "<br />" separators
 * because they are meant to be rendered as HTML tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Messages;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.OnlineNutritionists;
using Nop.Services.Security;
using Nop.Web.Controllers;
using Nop.Web.Framework.UI;
using Nop.Web.Framework.Themes;
using Nop.Core.Caching;
using Nop.Services.Media;
using Nop.Core.Domain;
using Nop.Services.Topics;
using Nop.Services.Configuration;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Common;
using Nop.Web.Areas.Medical.Models;
using Nop.Services.Messages;
using Nop.Web.Models.Message;
using Nop.Services.Doctors;
using Nop.Services.Questionnaire;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Services.MedicalAssistants;
using Nop.Core.Domain.Localization;
using Nop.Services.Catalog;
using Nop.Services.Directory;
using Nop.Services.Common;
using Nop.Core.Domain.Directory;
using System.Net.Mail;
using System.Security.Cryptography;

namespace Doctor.Controllers
{
    public partial class HomeDoctorController : BasePublicController
    {
        #region Fields

        /// <summary>
        /// Each field is assigned exactly once in the constructor and is only read afterwards, so
        /// one controller instance shares these dependencies across all of its helper methods.
        /// </summary>
        private readonly ICustomerService _customerService;
        private readonly ICustomerActivityService _customerActivityService;
        private readonly IWorkContext _workContext;
        private readonly IDoctorService _doctorService;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        private readonly CustomerSettings _customerSettings;
        private readonly IPermissionService _permissionService;
        private readonly IPageHeadBuilder _pageHeadBuilder;
        private readonly IStoreContext _storeContext;
        private readonly IThemeContext _themeContext;
        private readonly IWebHelper _webHelper;
        private readonly ICacheManager _cacheManager;
        private readonly IPictureService _pictureService;
        private readonly StoreInformationSettings _storeInformationSettings;
        private readonly LocalizationSettings _localizationSettings;
        private readonly IPriceFormatter _priceFormatter;
        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly ITopicService _topicService;
        private readonly CommonSettings _commonSettings;
        private readonly IQuestionnaireService _questionnaireService;
        private readonly IMessageInboxService _messageInboxService;
        private readonly IWorkflowMessageService _workflowMessageService;
        private readonly ILogger _logService;
        private readonly IMedicalAssistantService _medicalAssistantService;
        private readonly ILanguageService _languageService;
        private readonly OnlinePractitionerSettings _onlinePractitionerSettings;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IDownloadService _downloadService;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly INotificationsHubService _notificationsHubService;

        #endregion

        #region Ctor

        /// <summary>
        /// Dependencies are supplied by the framework's dependency resolver. Each one that is kept
        /// is copied into the matching readonly field.
        /// </summary>
        public HomeDoctorController(
            ICustomerService customerService,
            ICustomerActivityService customerActivityService,
            IWorkContext workContext,
            IDoctorService doctorService,
            IOnlineNutritionistService onlineNutritionistService,
            CustomerSettings customerSettings,
            IPermissionService permissionService,
            IPageHeadBuilder pageHeadBuilder,
            IStoreContext storeContext,
            IThemeContext themeContext,
            IWebHelper webHelper,
            ICacheManager cacheManager,
            IPictureService pictureService,
            StoreInformationSettings storeInformationSettings,
            MediaSettings mediaSettings,
            IPriceFormatter priceFormatter,
            ILocalizationService localizationService,
            ICurrencyService currencyService,
            ISettingService settingService,
            ITopicService topicService,
            CommonSettings commonSettings,
            IQuestionnaireService questionnaireService,
            IMessageInboxService messageInboxService,
            IWorkflowMessageService workflowMessageService,
            ILogger logService,
            IMedicalAssistantService medicalAssistantService,
            LocalizationSettings localizationSettings,
            ILanguageService languageService,
            OnlinePractitionerSettings onlinePractitionerSettings,
            IDateTimeHelper dateTimeHelper,
            IDownloadService downloadService,
            IGenericAttributeService genericAttributeService,
            INotificationsHubService notificationsHubService
        )
        {
            _customerService = customerService;
            _customerActivityService = customerActivityService;
            _workContext = workContext;
            _doctorService = doctorService;
            _onlineNutritionistService = onlineNutritionistService;
            _customerSettings = customerSettings;
            _permissionService = permissionService;
            _pageHeadBuilder = pageHeadBuilder;
            _storeContext = storeContext;
            _themeContext = themeContext;
            _webHelper = webHelper;
            _cacheManager = cacheManager;
            _pictureService = pictureService;
            _storeInformationSettings = storeInformationSettings;
            _priceFormatter = priceFormatter;
            _localizationService = localizationService;
            _settingService = settingService;
            _topicService = topicService;
            _commonSettings = commonSettings;
            _questionnaireService = questionnaireService;
            _messageInboxService = messageInboxService;
            _workflowMessageService = workflowMessageService;
            _logService = logService;
            _medicalAssistantService = medicalAssistantService;
            _localizationSettings = localizationSettings;
            _languageService = languageService;
            _dateTimeHelper = dateTimeHelper;
            _onlinePractitionerSettings = onlinePractitionerSettings;
            _downloadService = downloadService;
            _genericAttributeService = genericAttributeService;
            _notificationsHubService = notificationsHubService;
        }

        #endregion

        #region Methods

        #region Appointments

        /// <summary>
        /// Builds one model per consultation whose appointment includes the given interval,
        /// matching on interval Id. NonAction keeps MVC from exposing it as a routable action. The
        /// isWeek flag decides only whether the duration gets a localized "minutes" suffix. An
        /// empty input, or no match, returns an empty list.
        /// </summary>
        [NonAction]
        protected virtual IList<DoctorScheduledConsultationModel> PrepareIntervalConsultationsListModel(DoctorScheduledAppointmentInterval interval, List<Consultation> consultations, bool isWeek = true)
        {
            var consultationModelList = new List<DoctorScheduledConsultationModel>();
            // The filter is lazy. A consultation qualifies when any interval of its appointment
            // has the same Id as the given interval, even if that interval belongs to another
            // nutritionist.
            var consultationsList = consultations.Where(x => x.DoctorAppointment.AppointmentIntervals.Any(q => q.Id == interval.Id));
            if (consultationsList.Count() > 0)
            {
                foreach (var consultation in consultationsList)
                {
                    // This localized "no answer" text is the fallback for a missing reason and a
                    // missing date of birth. Gender is always set to it.
                    var noAnswer = _localizationService.GetResource("doctorarea.appointments.appointment.no.answer");

                    var model = new DoctorScheduledConsultationModel();

                    model.ConsultationId = consultation.Id;
                    model.ReasonOfConsultation = !string.IsNullOrEmpty(consultation.ConsultationReason) ? consultation.ConsultationReason : noAnswer;

                    model.PatientName = consultation.Customer.FullName;

                    model.Gender = noAnswer;
                    // GetAttribute yields null when the customer has no stored date of birth, so
                    // the fallback text is shown in that case.
                    model.DateOfBirth = consultation.Customer.GetAttribute<string>(SystemCustomerAttributeNames.DateOfBirth) ?? noAnswer;

                    model.IsPaidByCustomer = consultation.IsPaidByCustomer;

                    // The span runs from the earliest start to the latest end across all of the
                    // appointment's intervals. For example, intervals 09:00-09:30 and 09:30-10:00
                    // give "09:00" and "10:00". First throws if the appointment has no intervals.
                    // In the TimeSpan format string the colon is escaped, and hh is the hours
                    // component.
                    var StartHour = consultation.DoctorAppointment.AppointmentIntervals.OrderBy(c => c.StartHour).Take(1).First().StartHour;
                    model.StartHourStr = StartHour.ToString(@"hh\:mm");
                    var EndHour = consultation.DoctorAppointment.AppointmentIntervals.OrderByDescending(c => c.EndHour).Take(1).First().EndHour;
                    model.EndHourStr = EndHour.ToString(@"hh\:mm");

                    var minutesAdd = " " + _localizationService.GetResource("doctorarea.appointments.appointment.minutes");
                    // With isWeek true the duration is the bare number, for example "30".
                    // Otherwise the localized minutes word is appended after a space, giving "30"
                    // followed by that word.
                    model.Duration = consultation.ChosenDoctorConsultationType.Duration.ToString() + (isWeek ? "" : minutesAdd);

                    model.CustomerGuid = consultation.Customer.CustomerGuid.ToString();

                    var consultationTypeName = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(consultation.ConsultationType).Name;
                    // The session type's Name must exactly match a ConsultationType member name,
                    // because Enum.Parse is case-sensitive and throws ArgumentException for an
                    // unknown name.
                    var consultationType = (ConsultationType)Enum.Parse(typeof(ConsultationType), consultationTypeName);
                    model.TypeOfConsultation = _localizationService.GetResource(consultationType.GetDescription());

                    // The location is taken from the first interval in collection order. It is
                    // appended only for physical consultations that have one, with no space before
                    // the parenthesis: the localized type text followed by "(" location ")".
                    var location = consultation.DoctorAppointment.AppointmentIntervals.FirstOrDefault()?.Location;
                    if (consultationTypeName == ConsultationType.Physical.ToString() && location != null)
                    {
                        model.TypeOfConsultation += string.Format("({0})", location.GetLocalized(x => x.Name));
                    }

                    model.ConsultationStatusId = consultation.ConsultationStatus;

                    model.DisplayHour = false;
                    model.DisplayNone = false;

                    model.IsGroupConsultation = consultation.IsGroupConsultation;
                    model.IsSpecialistsBoard = consultation.IsSpecialistsBoard;

                    var consultationParticipants = _doctorService.GetConsultationPatientsNames(consultation, true, "<br />");
                    model.ConsultationParticipants = (!string.IsNullOrEmpty(consultationParticipants) ? consultationParticipants : "");

                    // This is the position of the given interval among the appointment's intervals
                    // of the same nutritionist, in collection order. Index 0 leaves both flags
                    // false, index 1 sets DisplayHour, and index 2 or more sets both DisplayHour
                    // and DisplayNone. If the interval is not found, FindIndex returns -1 and both
                    // flags stay false.
                    var intervalIndex = consultation.DoctorAppointment.AppointmentIntervals.Where(x => x.NutritionistId == interval.NutritionistId).ToList().FindIndex(x => x.Id == interval.Id);

                    if (intervalIndex >= 1)
                    {
                        model.DisplayHour = true;
                    }
                    if (intervalIndex >= 2)
                    {
                        model.DisplayNone = true;
                    }

                    // Both status fields resolve the same description through the
                    // ConsultationStatus enum, so they hold identical text.
                    model.ConsultationStatus = _localizationService.GetResource(((ConsultationStatus)consultation.ConsultationStatus).GetDescription());
                    model.ConsultationStatusShort = _localizationService.GetResource(((ConsultationStatus)consultation.ConsultationStatus).GetDescription());

                    // Participant names are added to the tooltip only for group consultations. The
                    // parts are joined with HTML line breaks.
                    model.TooltipText = model.StartHourStr + "-" + model.EndHourStr + "<br />" + model.TypeOfConsultation + "<br />" + (model.IsGroupConsultation ? model.ConsultationParticipants : "");

                    // Every interval of the appointment is listed, including those owned by other
                    // nutritionists, so a view can see all slots the booking occupies.
                    foreach (var own in consultation.DoctorAppointment.AppointmentIntervals)
                    {
                        model.BookedAppointments.Add(new DoctorScheduledConsultationAppointmnetModel
                        {
                            IntervalId = own.Id,
                            StartHour = own.StartHour.ToString(@"hh\:mm"),
                            EndHour = own.EndHour.ToString(@"hh\:mm")
                        });
                    }

                    consultationModelList.Add(model);
                }
            }

            return consultationModelList;
        }

        /// <summary>
        /// Maps each consultation to a listing row. It adds the localized status, the scheduled
        /// start, the measured duration, the cost with the currency name, the specialty and
        /// service, the location, and the names of participants and specialists. Rows are returned
        /// in input order, and an empty input gives an empty list.
        /// </summary>
        [NonAction]
        protected virtual IList<AppointmentsItemModel> AddConsultationsToListModel(IList<Consultation> consultations)
        {
            var list = new List<AppointmentsItemModel>();

            foreach (var cons in consultations)
            {
                var model = new AppointmentsItemModel();

                model.ConsultationId = cons.Id;
                model.CustomerFullName = cons.Customer.FullName;
                model.ConsultationReason = cons.ConsultationReason;
                // The stored status integer is interpreted through ConsultationStatusForListing
                // here, not ConsultationStatus, so listing labels can differ from those in the
                // interval view.
                model.ConsultationStatus = _localizationService.GetResource(((ConsultationStatusForListing)cons.ConsultationStatus).GetDescription());
                model.ConsultationStatusId = cons.ConsultationStatus;

                // The scheduled moment is the appointment date plus the start hour (a TimeSpan) of
                // the first interval in collection order. With no intervals the date is left
                // unchanged.
                model.AppointmentDate = cons.DoctorAppointment.AppointmentDate;
                if (cons.DoctorAppointment.AppointmentIntervals.Count > 0)
                {
                    model.AppointmentDate += cons.DoctorAppointment.AppointmentIntervals.FirstOrDefault().StartHour;
                }
                model.CreationDate = _dateTimeHelper.ConvertToUserTime(cons.CreatedOnUtc, DateTimeKind.Utc);

                model.IsGroupConsultation = cons.IsGroupConsultation;
                model.IsSpecialistsBoard = cons.IsSpecialistsBoard;
                // This is true only when the logged-in customer is the customer linked to the
                // consultation's main nutritionist record.
                model.CurrentSpecialistIsMainSpecialist = cons.OnlineNutritionist.CustomerId == _workContext.CurrentCustomer.Id;

                var consultationParticipants = _doctorService.GetConsultationPatientsNames(cons, true, "<br />");
                model.ConsultationParticipants = (!string.IsNullOrEmpty(consultationParticipants) ? consultationParticipants : "");

                model.ConsultationSpecialists = _doctorService.GetConsultationOtherSpecialistsNames(cons, true, "<br />");

                model.StartDate = cons.StartDate;

                model.EndTime = cons.EndTime;

                // The time span is zero unless both StartDate and EndTime are set. So a started
                // consultation without an end shows "0:0:0", while one with no StartDate shows
                // "Unknown". The parts are not zero-padded and Hours drops whole days: 1h 5m 3s
                // gives "1:5:3", and 25 hours gives "1:0:0".
                TimeSpan timeDifference = (cons.StartDate != null && cons.EndTime != null) ? ((DateTime)cons.EndTime).Subtract((DateTime)cons.StartDate) : default(TimeSpan);
                model.Duration = cons.StartDate != null ? string.Format("{0}:{1}:{2}", timeDifference.Hours, timeDifference.Minutes, timeDifference.Seconds) : "Unknown";

                // "0.##" keeps at most two decimals and drops trailing zeros: 12.50 gives "12.5"
                // and 12 gives "12". The working currency's localized name is appended instead of
                // using the price formatter.
                model.FinalCost = cons.FinalCost.ToString("0.##") + " " + _workContext.WorkingCurrency.GetLocalized(x => x.Name);

                // The null-conditional chain yields null when the consultation type, its topic
                // mapping or its topic is missing.
                model.Speciality = cons.ChosenDoctorConsultationType?.OnlineNutritionistTopicMapping?.OnlineNutritionistTopic?.GetLocalized(x => x.Name);
                model.MedicalService = cons.ChosenDoctorConsultationType?.GetLocalized(x => x.Title);

                var consultationTypeName = _onlineNutritionistService.GetOnlineNutritionistSessionTypeById(cons.ConsultationType).Name;
                var consultationType = (ConsultationType)Enum.Parse(typeof(ConsultationType), consultationTypeName);
                var locationName = _localizationService.GetResource(consultationType.GetDescription());

                // Location defaults to the localized consultation type. For physical consultations
                // it is replaced by the first interval's location name, falling back to the type
                // text when there is no interval or location.
                model.MedicalServiceTooltip = model.MedicalService ?? "";
                model.Location = locationName;
                if (consultationTypeName == ConsultationType.Physical.ToString())
                {
                    model.Location = cons.DoctorAppointment.AppointmentIntervals.FirstOrDefault()?.Location?.GetLocalized(x => x.Name) ?? locationName;
                }

                // For a specialists board, the tooltip also lists the other specialists under a
                // localized heading, separated by HTML line breaks.
                if (model.IsSpecialistsBoard)
                {
                    model.MedicalServiceTooltip += "<br /> " + _localizationService.GetResource("doctorarea.areas.specialists") + ":<br /> " + model.ConsultationSpecialists;
                }

                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// Collects the messages that patients sent to the given customer. It first resolves the
        /// "from patient" inbox category by its system name, then maps each message to an inbox
        /// model with times shown in the user's time zone.
        /// </summary>
        [NonAction]
        protected List<MessageInboxModel> PreparePatientMessages(int customerId)
        {
            var patientMessageList = new List<MessageInboxModel>();

            // If no category has that system name, the null-conditional Id is null, and the
            // explicit cast to int throws InvalidOperationException before any messages are
            // fetched.
            var messagesFromPatientsList = _messageInboxService.GetMessagesFromPatients(customerId, (int)_messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.FromPatient.ToString())?.Id);

            foreach (var messageItem in messagesFromPatientsList)
            {
                // Missing sender or recipient ids become 0, and the sender name is null when no
                // sender user is loaded. CreatedOnUtc is treated as UTC and converted to the
                // current user's time.
                patientMessageList.Add(new MessageInboxModel()
                {
                    Id = messageItem.Id,
                    FromUserId = messageItem.FromUserId ?? 0,
                    FromUserName = messageItem.FromUser?.FullName,
                    ToUserId = messageItem.ToUserId ?? 0,
                    Subject = messageItem.Subject,
                    Body = messageItem.Body,
                    CreatedOn = _dateTimeHelper.ConvertToUserTime(messageItem.CreatedOnUtc, DateTimeKind.Utc)
                });
            }

            return patientMessageList;
        }
        #endregion
        #endregion
    }
}
