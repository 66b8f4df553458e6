/*
 * Defines view models for a specialist's appointment list, weekly calendar, scheduling form and
 * waiting room, with no behaviour beyond constructors and two date-label getters. Most
 * constructors create their list properties, so a new model renders empty collections rather than
 * nulls, while references such as ConsultationList, ScheduleAppointmentModel, AppListModel and
 * AllConsultationParticipants start null and must be assigned before use. Calendar data nests four
 * levels: AppointmentsModel holds day models, each day holds
 * DoctorScheduledAppointmentIntervalModel slots, each slot holds DoctorScheduledConsultationModel
 * bookings, and each booking lists DoctorScheduledConsultationAppointmnetModel intervals.
 * WaitingPatient rows are reused by both the waiting room and the appointments page.
 */
using Doctor.Models;
using Nop.Core;
using Nop.Core.Domain.AvailabilitiesSystem;
using Nop.Core.Domain.Doctor;
using Nop.Web.Models.Message;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace Nop.Web.Areas.Medical.Models
{
    public class AppointmentsListModel
    {
        /// <summary>
        /// Only AppointmentList is created here; ConsultationList is left untouched.
        /// </summary>
        public AppointmentsListModel()
        {
            AppointmentList = new List<AppointmentsItemModel>();
        }

        public int OnlineNutritionistId { get; set; }
        public bool ShowLocationColumn { get; set; }

        public IList<AppointmentsItemModel> AppointmentList { get; set; }

        /// <summary>
        /// Not created by the constructor, so it is null on a new instance until a caller assigns
        /// it, and code reading it must check for null first.
        /// </summary>
        public IList<AppointmentsItemModel> ConsultationList { get; set; }
    }

    /// <summary>
    /// Dates are kept as DateTime values, while duration and cost arrive as ready-formatted
    /// strings, so no arithmetic on them happens in this class.
    /// </summary>
    public class AppointmentsItemModel
    {
        public int ConsultationId { get; set; }
        public string CustomerFullName { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime AppointmentDate { get; set; }
        /// <summary>
        /// StartDate and EndTime are nullable, so a row can exist with no start or end recorded;
        /// CreationDate and AppointmentDate always hold a value, DateTime.MinValue when never set.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? EndTime { get; set; }
        public string Duration { get; set; }
        public string ConsultationReason { get; set; }
        public string ConsultationStatus { get; set; }
        public int ConsultationStatusId { get; set; }
        public string FinalCost { get; set; }

        public string MedicalService { get; set; }
        public string MedicalServiceTooltip { get; set; }
        public string Location { get; set; }
        public string Speciality { get; set; }

        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public bool CurrentSpecialistIsMainSpecialist { get; set; }
        public string ConsultationParticipants { get; set; }
        public string ConsultationSpecialists { get; set; }
    }

    public class VirtualWaitingRoomModel
    {
        /// <summary>
        /// All six list properties start empty so the view can loop over each queue even when it
        /// has no entries.
        /// </summary>
        public VirtualWaitingRoomModel()
        {
            WaitingPatients = new List<WaitingPatient>();
            UpcomingAppointments = new List<UpcomingAppointment>();
            AsynchronousConsultations = new List<WaitingPatient>();
            DoctorAsyncMessages = new List<DoctorReceivedMessagesModel>();
            PatientsMessages = new List<MessageInboxModel>();
            AvailabilityStatuses = new List<SelectListItem>();
            // The drop-down model is built eagerly with false passed to its constructor, so a new
            // waiting-room model never has a null DropDownConsultations.
            DropDownConsultations = new MedicalDocumentConsultationsDropDownModel(false);
        }
        public IList<WaitingPatient> WaitingPatients { get; set; }
        public IList<UpcomingAppointment> UpcomingAppointments { get; set; }

        /// <summary>
        /// Nullable, so null (no interval set) stays distinct from zero.
        /// </summary>
        public int? UpcomingAppointmentsDaysInterval { get; set; }

        public MedicalDocumentConsultationsDropDownModel DropDownConsultations { get; set; }

        public IList<WaitingPatient> AsynchronousConsultations { get; set; }

        public IList<DoctorReceivedMessagesModel> DoctorAsyncMessages { get; set; }

        public IList<MessageInboxModel> PatientsMessages { get; set; }
        public int AvailableStatus { get; set; }
        public IList<SelectListItem> AvailabilityStatuses { get; set; }
        public string TodayDateStr { get; set; }
        public bool HasUnfinishedMedicalReports { get; set; }
        public bool ShowMedicalDocumentsWarning { get; set; }
        public bool ShowOpenedConsultationsWarning { get; set; }
        public bool DisplaySendFileButton { get; set; }
        public bool ShowPatientQuestionnaires { get; set; }

        /// <summary>
        /// A separate value that this class never derives from PatientsMessages, so the count and
        /// the list can differ unless the caller keeps them in step.
        /// </summary>
        public int PatientMessagesCount { get; set; }

        public int SpecialistCustomerId { get; set; }

    }

    public class AppointmentsModel
    {
        /// <summary>
        /// Creates the three lists and the two single-day models; ScheduleAppointmentModel,
        /// AppListModel and SpecialistAvailabilitiesSystem are left null.
        /// </summary>
        public AppointmentsModel()
        {
            Appointments = new List<WaitingPatient>();
            AvailabilityStatuses = new List<SelectListItem>();
            AvailabilityItems = new List<DoctorScheduledAppointmentDefaultIntervalModel>();

            TodayAvailability = new DoctorScheduledAppointmentDefaultIntervalModel();
            ThisWeekAppointments = new List<DoctorScheduledAppointmentDefaultIntervalModel>();
            TodaysAppointments = new DoctorScheduledAppointmentDefaultIntervalModel();
        }
        public IList<WaitingPatient> Appointments { get; set; }
        public DateTime TodayDate { get; set; }
        public string CurrentMonth { get; set; }
        public string CurrentWeek { get; set; }
        public DateTime CurrentWeekMonday { get; set; }
        public int AvailableStatus { get; set; }
        public IList<SelectListItem> AvailabilityStatuses { get; set; }

        public bool IsImpersonatedDoctor { get; set; }

        public IList<DoctorScheduledAppointmentDefaultIntervalModel> AvailabilityItems { get; set; }

        //Only availabilities
        public DoctorScheduledAppointmentDefaultIntervalModel TodayAvailability { get; set; }
        /// <summary>
        /// Plain ints with no checks here; nothing in this class keeps them within a valid hour of
        /// day or ensures the start is before the end.
        /// </summary>
        public int StartProgramHour { get; set; }
        public int EndProgramHour { get; set; }

        //Appointments
        public IList<DoctorScheduledAppointmentDefaultIntervalModel> ThisWeekAppointments { get; set; }
        public DoctorScheduledAppointmentDefaultIntervalModel TodaysAppointments { get; set; }

        public ScheduleAppointmentDatesModel ScheduleAppointmentModel { get; set; }

        public AppointmentsListModel AppListModel { get; set; }

        public bool ShowIntervalDurationDisclaimer { get; set; }
        public int CurrentWeekIntervalDuration { get; set; }
        /// <summary>
        /// Nullable, so a missing end of validity stays distinguishable from any real date.
        /// </summary>
        public DateTime? CurrentWeekIntervalDurationValidUntil { get; set; }

        // Current specialist availabilities changing system
        public SpecialistAvailabilitiesSystem SpecialistAvailabilitiesSystem { get; set; }

    }

    /// <summary>
    /// One calendar day; its two label getters and the slot list are what the calendar view reads
    /// for that day.
    /// </summary>
    public class DoctorScheduledAppointmentDefaultIntervalModel
    {
        public DoctorScheduledAppointmentDefaultIntervalModel()
        {
            ScheduledAvailability = new List<DoctorScheduledAppointmentIntervalModel>();
        }
        public DateTime DateOfWeek { get; set; }
        /// <summary>
        /// The backing field stores the text exactly as assigned; diacritics are removed only when
        /// the property is read, so the stored value keeps its original characters and each read
        /// runs the conversion again.
        /// </summary>
        private string _dateStr;
        public string DateStr
        {
            get { return CommonHelper.RemoveDiacritics(_dateStr); }
            set { _dateStr = value; }
        }

        private string _dateStrFullDay;
        public string DateStrFullDay
        {
            // Same read-time conversion as DateStr, applied to the full-day label.
            get { return CommonHelper.RemoveDiacritics(_dateStrFullDay); }
            set { _dateStrFullDay = value; }
        }
        // na ovome ide lista na intervale dodate od strane lekara i nakon zakazanih sastanaka
        public IList<DoctorScheduledAppointmentIntervalModel> ScheduledAvailability { get; set; }
    }

    /// <summary>
    /// StartHour and EndHour are strings, so ordering or overlap between slots cannot be worked out
    /// from this class without parsing them.
    /// </summary>
    public class DoctorScheduledAppointmentIntervalModel
    {
        public DoctorScheduledAppointmentIntervalModel()
        {
            // The booking list starts empty, so a slot with no consultations yields zero entries
            // rather than null.
            BookedConsultation = new List<DoctorScheduledConsultationModel>();
        }
        public string StartHour { get; set; }
        public string EndHour { get; set; }
        public bool Busy { get; set; }
        public bool IsScheduledByDoctor { get; set; }
        public string DurationStr { get; set; }
        public bool IsRestrictedForCreatingAvailability { get; set; }
        public bool HasActiveAppointment { get; set; }
        public string Location { get; set; }

        public IList<DoctorScheduledConsultationModel> BookedConsultation { get; set; }
    }

    public class DoctorScheduledConsultationModel
    {
        public DoctorScheduledConsultationModel()
        {
            // Starts empty so a booking with no linked intervals still enumerates safely.
            BookedAppointments = new List<DoctorScheduledConsultationAppointmnetModel>();
        }

        public int ConsultationId { get; set; }
        public string ConsultationStatus { get; set; }
        public string ConsultationStatusShort { get; set; }
        public int ConsultationStatusId { get; set; }
        public string PatientName { get; set; }
        public string ReasonOfConsultation { get; set; }
        public string DateOfBirth { get; set; }
        public string Gender { get; set; }
        public string TypeOfConsultation { get; set; }
        public string Duration { get; set; }
        public string CustomerGuid { get; set; }
        public bool IsPaidByCustomer { get; set; }
        public string StartHourStr { get; set; }
        public string EndHourStr { get; set; }
        public bool DisplayHour { get; set; }
        public bool DisplayNone { get; set; }
        public string TooltipText { get; set; }
        /// <summary>
        /// One booking can span several intervals, each referenced by IntervalId with its own start
        /// and end strings.
        /// </summary>
        public IList<DoctorScheduledConsultationAppointmnetModel> BookedAppointments { get; set; }

        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public string ConsultationParticipants { get; set; }
    }

    public class DoctorScheduledConsultationAppointmnetModel
    {
        public int IntervalId { get; set; }

        public string StartHour { get; set; }
        public string EndHour { get; set; }

    }

    public class ScheduleAppointmentDatesModel
    {
        /// <summary>
        /// All seven option lists start empty; unless the caller fills them before rendering, the
        /// drop-downs offer no choices.
        /// </summary>
        public ScheduleAppointmentDatesModel()
        {
            AvailableAvailabilityStatuses = new List<SelectListItem>();
            AvailableTimeSlotDurations = new List<SelectListItem>();
            AvailableRepeatOptions = new List<SelectListItem>();

            AvailableStartHours = new List<SelectListItem>();
            AvailableEndHours = new List<SelectListItem>();
            AvailableMinutes = new List<SelectListItem>();
            AvailableLocations = new List<SelectListItem>();
        }

        public int NutritionistId { get; set; }

        /// <summary>
        /// Each selection is kept as an int next to the SelectListItem list it is chosen from, so
        /// the posted value is that item's value and not its display text.
        /// </summary>
        public int SelectedAvailabilityId { get; set; }
        public List<SelectListItem> AvailableAvailabilityStatuses { get; set; }

        public List<SelectListItem> AvailableStartHours { get; set; }
        public List<SelectListItem> AvailableEndHours { get; set; }
        public List<SelectListItem> AvailableMinutes { get; set; }

        /// <summary>
        /// The start time is split into separate hour and minute ints; combining them into a time
        /// is left to the code that reads the form.
        /// </summary>
        public int StartFromHour { get; set; }
        public int StartFromMinute { get; set; }

        public int SelectedTimeSlotDurationId { get; set; }
        public List<SelectListItem> AvailableTimeSlotDurations { get; set; }

        /// <summary>
        /// End time uses the same hour and minute split as the start.
        /// </summary>
        public int StartToHour { get; set; }
        public int StartToMinute { get; set; }

        /// <summary>
        /// An int rather than a bool, paired with AvailableRepeatOptions, so it carries the value
        /// of whichever repeat option was picked.
        /// </summary>
        public int IsRepeat { get; set; }
        public List<SelectListItem> AvailableRepeatOptions { get; set; }

        public int SelectedLocationId { get; set; }
        public List<SelectListItem> AvailableLocations { get; set; }
    }

    public class WaitingPatient
    {
        /// <summary>
        /// Only the two questionnaire lists are created; AllConsultationParticipants starts null.
        /// </summary>
        public WaitingPatient()
        {
            SpecialtyDoctorQuestionnaires = new List<PatientQuestionnaireModel>();
            UnassignedSpecialtyDoctorQuestionnaires = new List<UnassignedSpecialtyDoctorQuestionnaireModel>();
        }

        public int ConsultationId { get; set; }
        public string PatientName { get; set; }

        public string MainSpecialistName { get; set; }
        public string ParticipantsNames { get; set; }
        public string SpecialistsNames { get; set; }

        public string ReasonOfConsultation { get; set; }
        public string Duration { get; set; }
        public string TimeOfStart { get; set; }
        public string TypeOfConsultation { get; set; }
        public string ConsultationStatus { get; set; }

        public int ConsultationStatusId { get; set; }
        public string MinutesLeft { get; set; }
        /// <summary>
        /// MinutesLeft and MinutesLeftInt are assigned independently; nothing here keeps the text
        /// and the number in agreement.
        /// </summary>
        public int MinutesLeftInt { get; set; }

        public string CustomerGuid { get; set; }

        public bool IsGroupConsultation { get; set; }
        public bool IsSpecialistsBoard { get; set; }
        public bool IsCurrentDoctorMainDoctor { get; set; }

        public int CustomerId { get; set; }

        public bool TimeOfConsultationPassed { get; set; }

        public string ServiceType { get; set; }

        public bool HasFilesUploaded { get; set; }

        public string ConsultationType { get; set; }

        public string Location { get; set; }

        public string LegalSupervisor { get; set; }

        /// <summary>
        /// Declared as ICollection and not created by the constructor, so it is null until
        /// assigned.
        /// </summary>
        public ICollection<ConsultationParticipant> AllConsultationParticipants { get; set; }

        public List<PatientQuestionnaireModel> SpecialtyDoctorQuestionnaires { get; set; }
        public List<UnassignedSpecialtyDoctorQuestionnaireModel> UnassignedSpecialtyDoctorQuestionnaires { get; set; }

    }

}
