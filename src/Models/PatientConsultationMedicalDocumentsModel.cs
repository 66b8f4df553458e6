/*
 * Defines the view models for a patient's per-consultation history: a medical document entry, a
 * chat transcript with its messages, a history of recommendations and documents, and an
 * uploaded-files history with its file rows. Each history model repeats the same consultation
 * header fields (id, display string, start and end text, doctor name) and owns its child lists.
 * Each constructor creates those lists empty, so a view can enumerate them even when nothing was
 * added.
 */
using System;
using System.Collections.Generic;
using Nop.Core.Domain.Doctor;
using Nop.Web.Framework.Mvc;

namespace Doctor.Models
{
    public partial class PatientConsultationMedicalDocumentsModel : BaseNopEntityModel
    {
        public string DocumentTitle { get; set; }
        /// <summary>
        /// A non-nullable Guid, so an unset value is Guid.Empty rather than null.
        /// </summary>
        public Guid DownloadGuid { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public class PatientConsultationChatHistoryModel
    {
        public PatientConsultationChatHistoryModel()
        {
            MessageHistory = new List<PatientConsultationChatMessageModel>();
        }

        public int ConsultationId { get; set; }
        public string ConsultationStr { get; set; }
        public string ConsultationDateStart { get; set; }
        public string ConsultationDateEnd { get; set; }
        public string ConsultationDoctorName { get; set; }
        public IList<PatientConsultationChatMessageModel> MessageHistory { get; set; }
    }

    public partial class PatientConsultationChatMessageModel : BaseNopEntityModel
    {
        /// <summary>
        /// The sender is marked by two independent flags rather than one value; nothing here keeps
        /// them exclusive, so the code that fills the model decides which one is set.
        /// </summary>
        public bool IsDoctorMessage { get; set; }
        public bool IsClientMessage { get; set; }
        public string SenderName { get; set; }
        public string MessageDate { get; set; }
        public string MessageContent { get; set; }
    }

    public class PatientConsultationRecommendationHistoryModel
    {
        public PatientConsultationRecommendationHistoryModel()
        {
            Recommendations = new List<PatientConsultatationRecommendationModel>();
            MedicalDocuments = new List<PatientConsultationMedicalDocumentsModel>();
        }

        public int ConsultationId { get; set; }
        public string ConsultationStr { get; set; }
        public string ConsultationDateStart { get; set; }
        public string ConsultationDateEnd { get; set; }
        public string ConsultationDoctorName { get; set; }
        public IList<PatientConsultatationRecommendationModel> Recommendations { get; set; }
        public IList<PatientConsultationMedicalDocumentsModel> MedicalDocuments { get; set; }
    }

    public partial class PatientConsultationUploadedFilesHistoryModel
    {
        public PatientConsultationUploadedFilesHistoryModel()
        {
            UploadedFiles = new List<PatientConsultationUploadedFileModel>();
        }

        public int ConsultationId { get; set; }
        public string ConsultationStr { get; set; }
        public string ConsultationDateStart { get; set; }
        public string ConsultationDateEnd { get; set; }
        public string ConsultationDoctorName { get; set; }
        public string ConsultationAppointmentDate { get; set; }
        /// <summary>
        /// A nullable enum, so the history can be built with no uploader set. Each file row carries
        /// its uploader as plain text instead.
        /// </summary>
        public ConsultationFilesUploadedBy? UploadedBy { get; set; }
        public IList<PatientConsultationUploadedFileModel> UploadedFiles { get; set; }
    }

    public partial class PatientConsultationUploadedFileModel
    {
        public int ConsultationId { get; set; }
        public string FileName { get; set; }
        public string UploadedBy { get; set; }
        /// <summary>
        /// The download GUID, DeletedBy and DeletedOnUTC are all nullable, so a file row can exist
        /// without a download reference or any deletion data.
        /// </summary>
        public Guid? DownloadGuid { get; set; }
        public int CustomerId { get; set; }
        public string UploadedOn { get; set; }
        public int? DeletedBy { get; set; }
        public DateTime? DeletedOnUTC { get; set; }
    }
}
