/*
 * Summary row for one patient in a patient list: customer id, title and name parts, age and sex as
 * text, primary doctor, optional last visit, follow-up state and date, consultation reason,
 * optional pending consultation date, and an unfinished medical report flag.
 */
using System;
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public partial class PatientSmallModel : BaseNopEntityModel
    {
        public int PatientCustomerId { get; set; }
        public string PatientTitle { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientMiddleName { get; set; }
        public string PatientLastName { get; set; }
        public string PatientAge { get; set; }
        public string PatientSex { get; set; }
        public string PatientPrimaryDoctor { get; set; }
        public DateTime? PatientLastVisit { get; set; }
        public bool PatientHasFollowUp { get; set; }
        public bool PatientHasFollowUpToday { get; set; }
        public string PatientFollowUpDate { get; set; }
        public string ConsultationReason { get; set; }
        public DateTime? PendingConsultationDate { get; set; }
        public bool HasUnfinishedMedicalReport { get; set; }
    }
}
