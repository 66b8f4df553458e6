/*
 * Holds one recorded vital parameter reading for display; it keeps separate creation and
 * measurement times, and it may point to a downloadable file through a nullable GUID.
 */
using System;

namespace Doctor.Models
{
    public class CustomerVitalParameterEntryModel
    {
        public DateTime CreatedAt { get; set; }
        public string Value { get; set; }
        public string VitalParamName { get; set; }
        public bool Normal { get; set; }
        public string Details { get; set; }
        public DateTime MeasuredAt { get; set; }
        public Guid? DownloadGuid { get; set; }
        public string FileName { get; set; }
    }
}
