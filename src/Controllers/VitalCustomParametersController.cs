/*
 * Handles the practitioner's AJAX requests for custom vital parameters defined for one patient. It
 * checks names for duplicates, adds and edits parameters, and lists which weekdays fall inside a
 * measurement date range. Add and edit follow the same sequence: load the patient, validate the
 * input, require a qualifying consultation between the logged-in practitioner and that patient,
 * persist the parameter and append a history snapshot. Where the change affects the patient, they
 * also post a localized inbox notification and push a notification update.
 * ValidateParameterPerDayTime and HasConsultationsWithPatient are the checks shared by both write
 * actions, and every result goes back as JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Doctor.Models;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.OnlineNutritionists;
using Nop.Core.Domain.VitalParameters;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Doctors;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.OnlineNutritionists;
using Nop.Services.VitalParameters;
using Nop.Web.Controllers;
using Nop.Web.Framework.Validators;

namespace Doctor.Controllers
{
    /// <summary>
    /// Every action returns a JSON object with a success flag. Failures carry a lowercase message
    /// key, while the add and edit success replies use Message with a capital M, so client code
    /// must read both spellings.
    /// </summary>
    public class VitalCustomParametersController : BasePublicController
    {
        /// <summary>
        /// Injected services are held read-only and the controller keeps no per-request state of
        /// its own. Each action reads what it needs from these services and from the current work
        /// and store contexts.
        /// </summary>
        private readonly IVitalParametersCustomCustomerMapService _customParametersService;
        private readonly IVitalParametersCustomCustomerMapHistoryService _customParametersHistoryService;
        private readonly ICustomerService _customerService;
        private readonly IOnlineNutritionistService _onlineNutritionistService;
        private readonly ILocalizationService _localizationService;
        private readonly IWorkContext _workContext;
        private readonly IDateTimeHelper _dateTimeHelper;
        private readonly IStoreContext _storeContext;
        private readonly LocalizationSettings _localizationSettings;
        private readonly IMessageInboxService _messageInboxService;
        private readonly IVitalParametersService _vitalParametersService;
        private readonly IDoctorService _doctorService;
        private readonly OnlinePractitionerSettings _onlinePractitionerSettings;
        private readonly INotificationsHubService _notificationsHubService;

        /// <summary>
        /// Dependencies arrive through constructor injection and are stored as given; nothing is
        /// loaded or validated here.
        /// </summary>
        public VitalCustomParametersController(IVitalParametersCustomCustomerMapService customParametersService,
            IVitalParametersCustomCustomerMapHistoryService customParametersHistoryService,
            ICustomerService customerService,
            IOnlineNutritionistService onlineNutritionistService,
            ILocalizationService localizationService,
            IWorkContext workContext,
            IDateTimeHelper dateTimeHelper,
            IStoreContext storeContext,
            LocalizationSettings localizationSettings,
            IMessageInboxService messageInboxService,
            IVitalParametersService vitalParametersService,
            IDoctorService doctorService,
            OnlinePractitionerSettings onlinePractitionerSettings,
            INotificationsHubService notificationsHubService)
        {
            this._customParametersService = customParametersService;
            this._customParametersHistoryService = customParametersHistoryService;
            this._customerService = customerService;
            this._onlineNutritionistService = onlineNutritionistService;
            this._localizationService = localizationService;
            this._workContext = workContext;
            this._dateTimeHelper = dateTimeHelper;
            this._storeContext = storeContext;
            this._localizationSettings = localizationSettings;
            this._messageInboxService = messageInboxService;
            this._vitalParametersService = vitalParametersService;
            this._doctorService = doctorService;
            this._onlinePractitionerSettings = onlinePractitionerSettings;
            this._notificationsHubService = notificationsHubService;
        }

        /// <summary>
        /// Lets the client check a name before submitting. The customer id, name and paramId go
        /// straight to the lookup, and any returned parameter is reported as a duplicate.
        /// </summary>
        [HttpPost]
        public ActionResult CheckParameterName(int customerId, string paramName, int paramId = 0)
        {
            var param = _customParametersService.GetCustomParameterByCustomerIdAndName(customerId, paramName, paramId);
            if (param != null)
            {
                return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.parameter.alreadyexists") });
            }
            return Json(new { success = true });
        }

        /// <summary>
        /// Creates a new custom parameter for a patient. Checks run in order and the first failure
        /// returns its message: model state, patient exists, name unused, description length,
        /// per-day count and times, weekday selection for short ranges, consultation access.
        /// Nothing is written until all of them pass.
        /// </summary>
        [HttpPost]
        [ValidateAjax]
        public ActionResult AssignCustomVitalParameterToCustomer(VitalParametersCustomCustomerMapModel model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    var customer = _customerService.GetCustomerById(model.CustomerId);
                    if (customer == null)
                    {
                        return Json(new { success = false, message =_localizationService.GetResource("vitalparameters.patient.notfound") });
                    }

                    // Unlike CheckParameterName, no parameter id is passed here, so any existing
                    // parameter with this name for the patient blocks the insert.
                    var param = _customParametersService.GetCustomParameterByCustomerIdAndName(customer.Id, model.Name);
                    if (param != null)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.parameter.alreadyexists") });
                    }

                    // The null-conditional length yields null for a missing description, and null
                    // > 500 is false, so a missing description passes; 501 characters or more is
                    // rejected.
                    if (model.Description?.Length > 500)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.parameter.descriptionlengtherror") });
                    }

                    // An empty string means the per-day count and time list agree; anything else
                    // is a localized error that is returned as is.
                    string validationMsg = ValidateParameterPerDayTime(model.PerDay, model.PerDayTime);
                    if(!string.IsNullOrEmpty(validationMsg))
                    {
                        return Json(new { success = false, message = validationMsg });
                    }

                    // Weekday selection is only restricted when both dates are given and the span
                    // is under seven days. A week or more contains every weekday, so any selection
                    // is accepted.
                    if (model.StartMeasurement.HasValue && model.EndMeasurement.HasValue && (model.EndMeasurement.Value - model.StartMeasurement.Value).TotalDays < 7)
                    {
                        List<string> availableDays = new List<string>();
                        DateTime startMeasurement = _dateTimeHelper.ConvertToUserTime(model.StartMeasurement.Value, DateTimeKind.Utc);
                        DateTime endMeasurement = _dateTimeHelper.ConvertToUserTime(model.EndMeasurement.Value, DateTimeKind.Utc);
                        // Steps one day at a time, includes the end date and collects English
                        // DayOfWeek names. For example, Monday to Wednesday yields Monday, Tuesday
                        // and Wednesday, so a selection of Monday and Friday fails on Friday.
                        for (DateTime date = startMeasurement; date <= endMeasurement; date = date.AddDays(1))
                        {
                            availableDays.Add(date.DayOfWeek.ToString());
                        }

                        // Days is a comma-separated list of English weekday names. Each entry is
                        // trimmed before the lookup, so spaces after commas are tolerated, but the
                        // comparison is case-sensitive.
                        var selectedDays = model.Days.Split(',');
                        foreach(var day in selectedDays)
                        {
                            if (!availableDays.Contains(day.Trim()))
                            {
                                return Json(new { success = false, message = _localizationService.GetResource("VitalParameters.Parameter.InvalidDaysSelected") });
                            }
                        }
                    }
                    

                    // The current user's practitioner record is both the subject of the access
                    // check and the creator and last editor of the new parameter.
                    OnlineNutritionist loggedInPractitioner = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

                    // Access requires a future consultation or a qualifying past one with this
                    // patient; without it nothing is saved.
                    if (!HasConsultationsWithPatient(customer.Id, loggedInPractitioner.Id))
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.edit.notallowed") });
                    }

                    //insert new param
                    VitalParametersCustomCustomerMap newParam = new VitalParametersCustomCustomerMap()
                    {
                        CustomerId = customer.Id,
                        Name = model.Name,
                        Description = model.Description,
                        MeasureUnit = model.MeasureUnit,
                        IntervalMin = model.IntervalMin,
                        IntervalMax = model.IntervalMax,
                        ReferenceInterval = model.ReferenceInterval,
                        PerDay = model.PerDay,
                        PerDayTime = _vitalParametersService.ConvertPerDayTimeToUserTime(model.PerDayTime, true),
                        Days = model.Days,
                        State = true,
                        
                        CreatedById = loggedInPractitioner.Id,
                        CreatedBy = loggedInPractitioner,
                        CreatedAt = DateTime.Now,
                        LastEditedById = loggedInPractitioner.Id,
                        LastEditedBy = loggedInPractitioner,
                        LastEditedAt = DateTime.Now,
                        AddedToEmail = false,
                        ValueType = (int)VitalParameterValueType.Numeric,
                        StartMeasurement = model.StartMeasurement,
                        EndMeasurement = model.EndMeasurement
                    };

                    // The insert comes before the history snapshot so the snapshot is built from
                    // the persisted entity. New parameters are always stored active and numeric,
                    // with AddedToEmail false. Per-day times are stored through
                    // ConvertPerDayTimeToUserTime with true, the reverse of the false conversion
                    // the edit action uses before comparing.
                    _customParametersService.InsertCustomParameter(newParam);

                    // insert log with all over attributtes of class
                    var newparamHistory = new VitalParametersCustomCustomerMapHistory(newParam);
                    // Each insert or update appends one history row, so the history keeps a trail
                    // of parameter states.
                    _customParametersHistoryService.InsertCustomParameterHistory(newparamHistory);

                    // Send Notification to Customer
                    var patientLanguageId = customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                    // The notification language comes from the patient's stored language attribute
                    // for the current store; without one, the default admin language is used.
                    var languageIdForCustomer = patientLanguageId != null ? patientLanguageId.GetValueOrDefault() : _localizationSettings.DefaultAdminLanguageId;

                    // The inbox category and category type are looked up by system name; if either
                    // is missing, its id stays null and the message is still created. Optional
                    // text fields fall back to "-", and dates use dd/MM/yyyy with the invariant
                    // culture. The argument order must match the placeholders of the
                    // Patient.NewParam.Body resource, which receives the dates twice.
                    MessageInbox message = new MessageInbox
                    {
                        CreatedOnUtc = DateTime.UtcNow,
                        ReadByReceiver = false,
                        Notification = true,
                        DeletedBySender = false,
                        DeletedByReceiver = false,
                        ToUserId = customer.Id,
                        MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.PRACTITIONER.ToString())?.Id,
                        Subject = _localizationService.GetResource("Patient.NewParam.Subject", languageIdForCustomer, true),
                        Body = string.Format(_localizationService.GetResource("Patient.NewParam.Body", languageIdForCustomer, true), 
                            customer.FirstName,
                            _workContext.CurrentCustomer.FullName,
                            model.StartMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.EndMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.Name,
                            !string.IsNullOrWhiteSpace(model.Description) ? model.Description : "-",
                            model.MeasureUnit,
                            !string.IsNullOrWhiteSpace(model.ReferenceInterval) ? model.ReferenceInterval : "-",
                            model.StartMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.EndMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.PerDay,
                            !string.IsNullOrWhiteSpace(model.PerDayTime) ? model.PerDayTime : "-",
                            CommonHelper.TranslateDays(model.Days, languageIdForCustomer)
                            ),
                        MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.INFORMATION.ToString())?.Id,
                        PreviousMessageId = 0
                    };

                    // The message is inserted first because the hub update that follows is keyed
                    // by its category type id.
                    _messageInboxService.InsertMessage(message);
                    _notificationsHubService.UpdateCustomerNotificationsByType(customer.CustomerGuid.ToString(), customer.Id, message.MessageInboxCategoryTypeId);

                    return Json(new { success = true, Message = _localizationService.GetResource("vitalparameters.parameter.added") });
                }
                catch (Exception exc)
                {
                    // Any exception, including one raised after the parameter was already saved,
                    // ends in a failure reply carrying the exception text. A failure reply
                    // therefore does not mean that nothing was written.
                    return Json(new { success = false, message = exc.Message });
                }
            }
            // Reached only when model binding or validation failed; the generic error resource is
            // returned without field detail.
            return Json(new { success = false , message = _localizationService.GetResource("common.error") });
        }

        /// <summary>
        /// Updates an existing custom parameter. After validation it detects schedule changes and
        /// reactivation and posts at most one patient notification. It then copies the model onto
        /// the entity, saves it and appends a history snapshot.
        /// </summary>
        [HttpPost]
        [ValidateAjax]
        public ActionResult EditCustomVitalParameter(VitalParametersCustomCustomerMapModel model)
        {
            if (ModelState.IsValid)
            {
                try
                {
                    var customer = _customerService.GetCustomerById(model.CustomerId);
                    if (customer == null)
                    {
                        return Json(new { success = false, message =_localizationService.GetResource("vitalparameters.patient.notfound") });
                    }

                    var param = _customParametersService.GetCustomParameterById(model.ParameterId);
                    // A parameter that belongs to another patient is reported as not found, so
                    // pairing it with a different customer id does not reach it.
                    if (param == null || param.CustomerId != customer.Id)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.parameter.notfound") });
                    }

                    OnlineNutritionist loggedInPractitioner = _onlineNutritionistService.GetOnlineNutritionistByCustomerId(_workContext.CurrentCustomer.Id);

                    // A practitioner other than the creator may still edit the parameter but may
                    // not change its name or measurement unit; the comparison is exact and
                    // case-sensitive.
                    if (param.CreatedById != loggedInPractitioner.Id && (param.Name != model.Name || param.MeasureUnit != model.MeasureUnit))
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.edit.notallowed") });
                    }

                    // Consultation access is checked for every editor, whether or not they created
                    // the parameter.
                    if (!HasConsultationsWithPatient(customer.Id, loggedInPractitioner.Id))
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.edit.notallowed") });
                    }

                    if (model.Description != null && model.Description.Length > 500)
                    {
                        return Json(new { success = false, message = _localizationService.GetResource("vitalparameters.parameter.descriptionlengtherror") });
                    }

                    string validationMsg = ValidateParameterPerDayTime(model.PerDay, model.PerDayTime);
                    if (!string.IsNullOrEmpty(validationMsg))
                    {
                        return Json(new { success = false, message = validationMsg });
                    }

                    string paramSavedPerDayTime;
                    // Same weekday rule as in the add action; here the loop runs over the model
                    // dates directly.
                    if (model.StartMeasurement.HasValue && model.EndMeasurement.HasValue && (model.EndMeasurement.Value - model.StartMeasurement.Value).TotalDays < 7)
                    {
                        List<string> availableDays = new List<string>();
                        for (DateTime date = model.StartMeasurement.Value; date <= model.EndMeasurement.Value; date = date.AddDays(1))
                        {
                            availableDays.Add(date.DayOfWeek.ToString());
                        }

                        var selectedDays = model.Days.Split(',');
                        foreach (var day in selectedDays)
                        {
                            if (!availableDays.Contains(day.Trim()))
                            {
                                return Json(new { success = false, message = _localizationService.GetResource("VitalParameters.Parameter.InvalidDaysSelected") });
                            }
                        }
                    }

                    // The stored times are converted with false so they can be compared with the
                    // per-day times the client sent.
                    paramSavedPerDayTime = _vitalParametersService.ConvertPerDayTimeToUserTime(param.PerDayTime, false);

                    // Resolved before the change checks because both notification branches below
                    // need it.
                    var patientLanguageId = customer.GetAttribute<int?>(SystemCustomerAttributeNames.LanguageId, _storeContext.CurrentStore.Id);
                    var languageIdForCustomer = patientLanguageId != null ? patientLanguageId.GetValueOrDefault() : _localizationSettings.DefaultAdminLanguageId;

                    // A schedule change means different days (compared with DaysEN, ignoring
                    // case), per-day count, per-day times, or start or end date. Only a parameter
                    // that is currently active counts here; an inactive one is handled, if at all,
                    // by the reactivation branch below.
                    if ((!param.Days.Equals(model.DaysEN, StringComparison.InvariantCultureIgnoreCase) || 
                        param.PerDay != model.PerDay ||
                        !(paramSavedPerDayTime).Equals(model.PerDayTime, StringComparison.InvariantCultureIgnoreCase) ||
                        param.StartMeasurement != model.StartMeasurement || param.EndMeasurement != model.EndMeasurement)
                        && param.State)
                    {
                        // AddedToEmail is reset on any schedule change of an active parameter,
                        // even when the same edit deactivates it.
                        param.AddedToEmail = false;

                        // The patient is told about the modification only if the parameter stays
                        // active; deactivating it along with schedule changes sends nothing.
                        if (model.State)
                        {
                            // Uses the Patient.ParamModified templates, whose argument list has no
                            // repeated dates; the order must match that resource's placeholders.
                            MessageInbox message = new MessageInbox
                            {
                                CreatedOnUtc = DateTime.UtcNow,
                                ReadByReceiver = false,
                                Notification = true,
                                DeletedBySender = false,
                                DeletedByReceiver = false,
                                ToUserId = customer.Id,
                                MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.PRACTITIONER.ToString())?.Id,
                                Subject = _localizationService.GetResource("Patient.ParamModified.Subject", languageIdForCustomer, true),
                                Body = string.Format(_localizationService.GetResource("Patient.ParamModified.Body", languageIdForCustomer, true),
                                    customer.FirstName,
                                    _workContext.CurrentCustomer.FullName,
                                    model.Name,
                                    !string.IsNullOrWhiteSpace(model.Description) ? model.Description : "-",
                                    model.MeasureUnit,
                                    !string.IsNullOrWhiteSpace(model.ReferenceInterval) ? model.ReferenceInterval : "-",
                                    model.StartMeasurement?.ToString("dd/MM/yyyy") ?? "-",
                                    model.EndMeasurement?.ToString("dd/MM/yyyy") ?? "-",
                                    model.PerDay,
                                    !string.IsNullOrWhiteSpace(model.PerDayTime) ? model.PerDayTime : "-",
                                    CommonHelper.TranslateDays(model.Days, languageIdForCustomer)),
                                MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.INFORMATION.ToString())?.Id,
                                PreviousMessageId = 0
                            };

                            _messageInboxService.InsertMessage(message);
                            _notificationsHubService.UpdateCustomerNotificationsByType(customer.CustomerGuid.ToString(), customer.Id, message.MessageInboxCategoryTypeId);
                        }
                    }

                    // Any switch between active and inactive also resets AddedToEmail, so the flag
                    // is cleared in both directions.
                    if (param.State != model.State)
                    {
                        param.AddedToEmail = false;
                    }

                    // Descriptive fields are copied unconditionally. State, Days, dates and times
                    // are copied only after the reactivation check below, because that check reads
                    // the old State.
                    param.Name = model.Name;
                    param.MeasureUnit = model.MeasureUnit;
                    param.IntervalMin = model.IntervalMin;
                    param.IntervalMax = model.IntervalMax;
                    param.ReferenceInterval = model.ReferenceInterval;
                    param.Description = model.Description;
                    param.PerDay = model.PerDay;

                    // Compares the stored State with the requested one before it is overwritten;
                    // moving the State assignment above this line would make reactivation
                    // undetectable. It cannot fire together with the modification notice, which
                    // requires the stored State to be active.
                    if (!param.State && model.State)
                    {
                        // parameter reactivated - should notify patient

                        MessageInbox message = new MessageInbox
                        {
                            CreatedOnUtc = DateTime.UtcNow,
                            ReadByReceiver = false,
                            Notification = true,
                            DeletedBySender = false,
                            DeletedByReceiver = false,
                            ToUserId = customer.Id,
                            MessageInboxCategoryId = _messageInboxService.GetMessageInboxCategoryBySysName(MessageInboxCategoryTypes.PRACTITIONER.ToString())?.Id,
                            Subject = _localizationService.GetResource("Patient.NewParam.Subject", languageIdForCustomer, true),
                            Body = string.Format(_localizationService.GetResource("Patient.NewParam.Body", languageIdForCustomer, true),
                            customer.FirstName,
                            _workContext.CurrentCustomer.FullName,
                            model.StartMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.EndMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.Name,
                            !string.IsNullOrWhiteSpace(model.Description) ? model.Description : "-",
                            model.MeasureUnit,
                            !string.IsNullOrWhiteSpace(model.ReferenceInterval) ? model.ReferenceInterval : "-",
                            model.StartMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.EndMeasurement?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? "-",
                            model.PerDay,
                            !string.IsNullOrWhiteSpace(model.PerDayTime) ? model.PerDayTime : "-",
                            CommonHelper.TranslateDays(model.Days, languageIdForCustomer)
                            ),
                            MessageInboxCategoryTypeId = _messageInboxService.GetMessageInboxCategoryTypeBySysName(MessageInboxCategoryTypeTypes.INFORMATION.ToString())?.Id,
                            PreviousMessageId = 0
                        };
                        // Reactivation reuses the new-parameter templates, so the patient receives
                        // the same wording as for a newly added parameter.
                        _messageInboxService.InsertMessage(message);
                        _notificationsHubService.UpdateCustomerNotificationsByType(customer.CustomerGuid.ToString(), customer.Id, message.MessageInboxCategoryTypeId);
                    }

                    // Per-day times are stored in the same converted form as in the add action.
                    param.PerDayTime = _vitalParametersService.ConvertPerDayTimeToUserTime(model.PerDayTime, true);
                    param.Days = model.Days;
                    param.State = model.State;
                    param.StartMeasurement = model.StartMeasurement;
                    param.EndMeasurement = model.EndMeasurement;
                    // Only the last-editor fields change. CreatedById keeps the original
                    // practitioner, which the name and unit rule above relies on.
                    param.LastEditedById = loggedInPractitioner.Id;
                    param.LastEditedAt = DateTime.Now;
                    
                    // The entity is saved before the snapshot so the history row reflects the
                    // final edited state.
                    _customParametersService.UpdateCustomParameter(param);

                    // insert log with all over attributtes of class
                    var paramHistory = new VitalParametersCustomCustomerMapHistory(param);
                    _customParametersHistoryService.InsertCustomParameterHistory(paramHistory);

                    return Json(new { success = true, Message = _localizationService.GetResource("vitalparameters.parameter.edited") });
                }
                catch (Exception exc)
                {
                    return Json(new { success = false, message = exc.Message });
                }
            }
            return Json(new { success = false, message = _localizationService.GetResource("common.error") });
        }


        /// <summary>
        /// Returns an empty string when the per-day count and the time list agree, otherwise a
        /// localized error. With perDay above one, exactly that many comma-separated times are
        /// required; with perDay of one, at most one time is allowed. With zero or less, any number
        /// of times passes the count check. Each time must then match the pattern.
        /// </summary>
        public string ValidateParameterPerDayTime(int perDay, string perDayTime)
        {
            if(perDay > 1 && string.IsNullOrEmpty(perDayTime))
            {
                return _localizationService.GetResource("vitalparameters.parameter.perDayTime.matchError");
            }

            if (!string.IsNullOrEmpty(perDayTime))
            {
                // Splitting "08:00, 14:00,20:00" gives three parts, so perDay 3 matches and perDay
                // 2 fails. Empty entries from a trailing comma count as parts and then fail the
                // pattern.
                string[] perDayTimeParts = perDayTime.Split(',');
                if ((perDay > 1 && perDay != perDayTimeParts.Length) ||
                    (perDay == 1 && perDay < perDayTimeParts.Length))
                {
                    return _localizationService.GetResource("vitalparameters.parameter.perDayTime.matchError");
                }

                // Accepts H:MM or HH:MM with optional :SS, hours 0 to 24, and minutes and seconds
                // 00 to 59; for example 8:05 and 20:30:15 pass, while 8:5 and 25:00 fail. A
                // two-second match timeout throws, and the calling actions' catch turns that into
                // a failure reply.
                Regex regex = new Regex(@"^([0-1]?[0-9]|2[0-4]):([0-5][0-9])(:[0-5][0-9])?$", RegexOptions.None, TimeSpan.FromSeconds(2));

                foreach(string perDayTimePart in perDayTimeParts)
                {
                    // Parts are trimmed, so spaces around commas are allowed.
                    if (!regex.IsMatch(perDayTimePart.Trim()))
                    {
                        return _localizationService.GetResource("vitalparameters.parameter.hours.invalidFormat");
                    }
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Tells the client which weekdays can be selected for a measurement range. Both strings
        /// are parsed with the server's current culture, and if either fails a localized error is
        /// returned.
        /// </summary>
        [HttpPost]
        public ActionResult GetMeasurementIntervalDays(string startDateStr, string endDateStr)
        {
            DateTime startDate;
            DateTime endDate;

            if(!DateTime.TryParse(startDateStr, out startDate) || !DateTime.TryParse(endDateStr, out endDate))
            {
                return Json(new { success = false, message = _localizationService.GetResource("VitalParameters.AvailableDaysIninterval.Error") });
            }

            // Each entry pairs an English DayOfWeek name (Item1) with a second string (Item2) that
            // is passed through to the client.
            List<Tuple<string, string>> weekDays = CommonHelper.GetAllWeekDays();

            // A span of seven days or more contains every weekday, so the full list is returned
            // unchanged in its own order.
            if ((endDate - startDate).TotalDays >= 7)
            {
                return Json(new { success = true, weekDays = weekDays });
            }

            List<Tuple<string, string, int>> availableDays = new List<Tuple<string, string, int>>();
            // The span is under seven days, so the inclusive loop visits at most seven dates and
            // no weekday is added twice.
            for (DateTime date = startDate; date <= endDate; date = date.AddDays(1))
            {
                Tuple<string, string> dayItem = weekDays.FirstOrDefault(x => x.Item1.Equals(date.DayOfWeek.ToString()));
                if (dayItem != null)
                {
                    // Item3 renumbers the week to start on Monday: ((int)DayOfWeek + 6) % 7 maps
                    // Monday 1 to 0 and Sunday 0 to 6. For Friday to Monday, the entries Friday 4,
                    // Saturday 5, Sunday 6 and Monday 0 are sorted to Monday, Friday, Saturday,
                    // Sunday.
                    availableDays.Add(new Tuple<string, string, int>(dayItem.Item1, dayItem.Item2, ((int)date.DayOfWeek + 6) % 7));
                }
            }

            availableDays = availableDays.OrderBy(x => x.Item3).ToList();
            // The short-range reply carries three-part entries and the full-week reply two-part
            // ones, under the same weekDays key.
            return Json(new { success = true, weekDays = availableDays });
        }

        /// <summary>Whether the practitioner has a coming consultation with the patient, or a booked, paid or confirmed one recent enough.</summary>
        private bool HasConsultationsWithPatient(int customerId, int onlineNutritionistId)
        {
            // These states filter only the past-consultation lookup; the future lookup uses its
            // own rule.
            var consultationStates = new List<ConsultationStatus> { ConsultationStatus.Booked, ConsultationStatus.Payed, ConsultationStatus.Confirmed };
            // Both queries always run, and the result is true if either one finds any
            // consultation.
            var futureConsults = _doctorService.GetFuturePendingConsultationsByCustomerId(customerId, onlineNutritionistId).Any();
            // The settings value is passed as the lookup's day window.
            var allPastConsults = _doctorService.GetAllConsultationsByDoctorIdAndCustomerId
                (customerId, onlineNutritionistId, consultationStates, _onlinePractitionerSettings.ConsultationsDaysDifferenceMedicalDocuments)
                .Any();

            return futureConsults || allPastConsults;
        }
    }
}
