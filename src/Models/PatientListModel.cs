/*
 * Carries a patient list page: all patients, today's follow-ups and shared-patient info, with
 * counts, presence flags, a search keyword and switches for report status and sharing.
 */
using Nop.Web.Framework.Mvc;
using System.Collections.Generic;

namespace Doctor.Models
{
    public class PatientListModel : BaseNopEntityModel
    {
        public PatientListModel()
        {
            Patients = new List<PatientSmallModel>();
            TodaysFollowUps = new List<PatientSmallModel>();
            SharedPatientsInfo = new List<SharedPatientInfoModel>();
        }

        public IList<PatientSmallModel> Patients { get; set; }
        public IList<PatientSmallModel> TodaysFollowUps { get; set; }
        public IList<SharedPatientInfoModel> SharedPatientsInfo { get; set; }

        /// <summary>
        /// Counts and Has flags are set apart from the lists, so whoever fills the model must keep
        /// them consistent.
        /// </summary>
        public int NrOfPatients { get; set; }
        public int NrOfFollowUps { get; set; }

        public bool HasPatients { get; set; }
        public bool HasFollowUps { get; set; }

        public bool ShowMedicalReportStatus { get; set; }
        public string SearchCustomerByKeyword { set; get; }

        public bool AllowSharePatient { get; set; }
    }
}
