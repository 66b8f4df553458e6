/*
 * Groups a patient's uploaded files into three lists: files from the customer, from the last
 * consultation and for the next one.
 */
using Nop.Web.Framework.Mvc;
using System.Collections.Generic;

namespace Doctor.Models
{
    public class PatientFilesModel : BaseNopEntityModel
    {
        /// <summary>
        /// All three lists start empty rather than null, so views can iterate them without checks.
        /// </summary>
        public PatientFilesModel()
        {
            CustomerUploadedFilesList = new List<UploadedFileModel>();
            LastConsultationUploadedFilesList = new List<UploadedFileModel>();
            NextConsultationUploadedFilesList = new List<UploadedFileModel>();
        }

        public IList<UploadedFileModel> CustomerUploadedFilesList { get; set; }
        public IList<UploadedFileModel> LastConsultationUploadedFilesList { get; set; }
        public IList<UploadedFileModel> NextConsultationUploadedFilesList { get; set; }
    }
}
