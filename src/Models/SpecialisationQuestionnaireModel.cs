/*
 * Holds a specialisation questionnaire as question and answer text pairs, with its name, the
 * specialisation name and an optional last update. It also defines an uploaded-file row with
 * uploader, an optional download GUID, a consultation link, deletion data and a shared flag.
 */
using System;
using System.Collections.Generic;

namespace Doctor.Models
{
    public partial class SpecialisationQuestionnaireModel
    {
        /// <summary>
        /// Starts the question list empty, so it can be enumerated before any pairs are added.
        /// </summary>
        public SpecialisationQuestionnaireModel()
        {
            QuestionAnswerList = new List<QuestionAnswerModel>();
        }
        public string QuestionnaireName { get; set; }
        public string SpecialisationName { get; set; }
        public DateTime? LastUpdatedOn { get; set; }
        public IList<QuestionAnswerModel> QuestionAnswerList { get; set; }
    }

    public partial class QuestionAnswerModel
    {
        public string Question { get; set; }
        public string Answer { get; set; }
    }

    public partial class UploadedFileModel
    {
        public string Title { get; set; }
        public string UploadedBy { get; set; }
        public Guid? DownloadGuid { get; set; }
        public int CustomerId { get; set; }
        public string UploadedOn { get; set; }
        public int ConsultationId { get; set; }
        public string ConsultationDate { get; set; }
        public int? DeletedBy { get; set; }
        public DateTime? DeletedOnUTC { get; set; }
        public bool Shared { get; set; }
    }
}
