/*
 * Describes an uploaded document for display and also carries a posted file for a new upload.
 */
using Nop.Web.Framework.Mvc;
using System;
using System.ComponentModel;
using System.Web;

namespace Doctor.Models
{
    public class OnlineNutritionistDocumentModel : BaseNopEntityModel
    {
        /// <summary>
        /// Nullable, so a document need not belong to a customer.
        /// </summary>
        public int? CustomerId { get; set; }
        public int UploadedById { get; set; }
        public Guid? DownloadGuid { get; set; }
        public string DocumentTitle { get; set; }
        public string DocumentExtension { get; set; }
        public string CreatedOnUtc { get; set; }

        /// <summary>
        /// The display name labels the upload field in forms.
        /// </summary>
        [DisplayName("Upload File")]
        public HttpPostedFileBase Document { get; set; }
    }
}
