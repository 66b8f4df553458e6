// Stand-in for the host platform's practitioner service, over the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Doctor;
using Nop.Core.Domain.OnlineNutritionists;

namespace Nop.Services.OnlineNutritionists
{
    public interface IOnlineNutritionistService
    {
        OnlineNutritionist GetOnlineNutritionistByCustomerId(int customerId);
        IEnumerable<OnlineNutritionist> GetOnlineNutritionists(int storeId, int topicId, int sessionTypeId, int locationId, int languageId, int genderId, int pageIndex, int pageSize);
        IEnumerable<OnlineNutritionist> GetAllDoctorsByName(string term);
        void UpdateOnlineNutritionist(OnlineNutritionist onlineNutritionist);
        OnlineNutritionistSessionType GetOnlineNutritionistSessionTypeById(int sessionTypeId);
        IEnumerable<OnlineNutritionist> GetAllOnlineNutritionists(string name = null, int? topicId = null, int? sessionTypeId = null, int? locationId = null, int? professionalTitleId = null, int? customerId = null, int storeId = 0, int activeOnly = 0);
        List<int> GetOnlineNutritionistTopicIdsByNutritionistId(int onlineNutritionistId);
        OnlineNutritionist GetOnlineNutritionistById(int onlineNutritionistId);
        IEnumerable<OnlineNutritionist> GetDoctorsForSharingPatient(int onlineNutritionistId, int customerId);
        OnlineNutritionistSessionType GetOnlineNutritionistSessionTypeByName(string name);
        IEnumerable<SharedPatient> GetSharedPatientsByOnlineNutritionistId(int onlineNutritionistId);
        void InsertSharedPatient(SharedPatient sharedPatient);

        int GetOneOffConsultationDurationForDate(int onlineNutritionistId, DateTime date);
        DateTime? GetOneOffConsultationDurationValidUntilForDate(int onlineNutritionistId, DateTime date);
        bool HasOneOffConsultationDurationHistory(int onlineNutritionistId);
        IEnumerable<Location> GetAllLocationsByOnlineNutritionistId(int onlineNutritionistId);
        List<OnlineNutritionistTreatmentCourse> GetAllActiveOnlineNutritionistTreatmentCoursesByOnlineNutritionistIds(List<int> onlineNutritionistIds);
        IEnumerable<OnlineNutritionistTreatmentCourse> GetAllOnlineNutritionistTreatmentCoursesByOnlineNutritionistId(int onlineNutritionistId, bool onlyActive);
    }

    public class OnlineNutritionistService : IOnlineNutritionistService
    {
        public OnlineNutritionist GetOnlineNutritionistByCustomerId(int customerId) =>
            HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.CustomerId == customerId);

        /// <summary>The active practitioners, one page of them; 0 for a filter means any.</summary>
        public IEnumerable<OnlineNutritionist> GetOnlineNutritionists(int storeId, int topicId, int sessionTypeId, int locationId, int languageId, int genderId, int pageIndex, int pageSize) =>
            HostData.Table<OnlineNutritionist>().Where(n => n.Active
                && (sessionTypeId == 0 || n.OnlineNutritionistSessionMappings.Any(m => m.OnlineNutritionistSessionTypeId == sessionTypeId))
                && (locationId == 0 || n.OnlineNutritionistLocationMapping.Any(m => m.OnlineNutritionistLocationId == locationId)))
                .OrderBy(n => n.FullName).Skip(pageIndex * pageSize).Take(pageSize).ToList();

        public IEnumerable<OnlineNutritionist> GetAllDoctorsByName(string term) =>
            HostData.Table<OnlineNutritionist>().Where(n => n.Active && (n.FullName ?? "").IndexOf(term ?? "", StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(n => n.FullName).ToList();

        public void UpdateOnlineNutritionist(OnlineNutritionist onlineNutritionist) => HostData.Link(onlineNutritionist);

        public OnlineNutritionistSessionType GetOnlineNutritionistSessionTypeById(int sessionTypeId) =>
            HostData.Table<OnlineNutritionistSessionType>().FirstOrDefault(t => t.Id == sessionTypeId);

        public List<int> GetOnlineNutritionistTopicIdsByNutritionistId(int onlineNutritionistId) =>
            HostData.Table<OnlineNutritionistTopicMapping>().Where(m => m.OnlineNutritionistId == onlineNutritionistId).Select(m => m.OnlineNutritionistTopicId).ToList();

        public OnlineNutritionist GetOnlineNutritionistById(int onlineNutritionistId) =>
            HostData.Table<OnlineNutritionist>().FirstOrDefault(n => n.Id == onlineNutritionistId);

        /// <summary>The practitioners matching every filter given; activeOnly 1 keeps the active ones.</summary>
        public IEnumerable<OnlineNutritionist> GetAllOnlineNutritionists(string name = null, int? topicId = null, int? sessionTypeId = null, int? locationId = null, int? professionalTitleId = null, int? customerId = null, int storeId = 0, int activeOnly = 0) =>
            HostData.Table<OnlineNutritionist>()
                .Where(n => activeOnly != 1 || n.Active)
                .Where(n => name == null || (n.FullName ?? "").IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                .Where(n => topicId == null || GetOnlineNutritionistTopicIdsByNutritionistId(n.Id).Contains(topicId.Value))
                .Where(n => sessionTypeId == null || n.OnlineNutritionistSessionMappings.Any(m => m.OnlineNutritionistSessionTypeId == sessionTypeId))
                .Where(n => locationId == null || n.OnlineNutritionistLocationMapping.Any(m => m.OnlineNutritionistLocationId == locationId))
                .Where(n => professionalTitleId == null || n.ProfessionalTitleId == professionalTitleId)
                .Where(n => customerId == null || n.CustomerId == customerId)
                .ToList();

        /// <summary>The other active practitioners who don't have the patient shared with them now.</summary>
        public IEnumerable<OnlineNutritionist> GetDoctorsForSharingPatient(int onlineNutritionistId, int customerId)
        {
            var sharedTo = GetCurrentShares().Where(s => s.SharedPatientId == customerId).Select(s => s.SharedToPractitionerId).ToList();
            return HostData.Table<OnlineNutritionist>().Where(n => n.Active && n.Id != onlineNutritionistId && !sharedTo.Contains(n.Id)).ToList();
        }

        public OnlineNutritionistSessionType GetOnlineNutritionistSessionTypeByName(string name) =>
            HostData.Table<OnlineNutritionistSessionType>().FirstOrDefault(t => t.Name == name);

        /// <summary>The patients shared with the practitioner whose share runs today.</summary>
        public IEnumerable<SharedPatient> GetSharedPatientsByOnlineNutritionistId(int onlineNutritionistId) =>
            GetCurrentShares().Where(s => s.SharedToPractitionerId == onlineNutritionistId).ToList();

        public void InsertSharedPatient(SharedPatient sharedPatient) => HostData.Insert(sharedPatient);

        private static IEnumerable<SharedPatient> GetCurrentShares() =>
            HostData.Table<SharedPatient>().Where(s => s.ShareStartDate <= DateTime.UtcNow && (s.ShareEndDate == null || s.ShareEndDate >= DateTime.UtcNow.Date)).ToList();

        private static IEnumerable<OneOffConsultationDurationHistory> History(int onlineNutritionistId) =>
            HostData.Table<OneOffConsultationDurationHistory>().Where(h => h.OnlineNutritionistId == onlineNutritionistId).OrderBy(h => h.ValidFrom);

        /// <summary>The slot length in force on that date: the latest history entry from before it, else the current one.</summary>
        public int GetOneOffConsultationDurationForDate(int onlineNutritionistId, DateTime date) =>
            History(onlineNutritionistId).LastOrDefault(h => h.ValidFrom.Date <= date.Date)?.Duration
            ?? GetOnlineNutritionistById(onlineNutritionistId)?.OneOffConsultationDuration ?? 0;

        /// <summary>The last day the length in force on that date holds, when a later one is planned.</summary>
        public DateTime? GetOneOffConsultationDurationValidUntilForDate(int onlineNutritionistId, DateTime date) =>
            History(onlineNutritionistId).FirstOrDefault(h => h.ValidFrom.Date > date.Date)?.ValidFrom.Date.AddDays(-1);

        public bool HasOneOffConsultationDurationHistory(int onlineNutritionistId) => History(onlineNutritionistId).Any();

        public IEnumerable<Location> GetAllLocationsByOnlineNutritionistId(int onlineNutritionistId) =>
            HostData.Table<OnlineNutritionistLocationMapping>().Where(m => m.OnlineNutritionistId == onlineNutritionistId && m.OnlineNutritionistLocation != null)
                .Select(m => m.OnlineNutritionistLocation).ToList();

        public List<OnlineNutritionistTreatmentCourse> GetAllActiveOnlineNutritionistTreatmentCoursesByOnlineNutritionistIds(List<int> onlineNutritionistIds) =>
            HostData.Table<OnlineNutritionistTreatmentCourse>().Where(t => t.Active && onlineNutritionistIds.Contains(t.OnlineNutritionistId)).ToList();

        public IEnumerable<OnlineNutritionistTreatmentCourse> GetAllOnlineNutritionistTreatmentCoursesByOnlineNutritionistId(int onlineNutritionistId, bool onlyActive) =>
            HostData.Table<OnlineNutritionistTreatmentCourse>().Where(t => t.OnlineNutritionistId == onlineNutritionistId && (t.Active || !onlyActive)).ToList();
    }
}
