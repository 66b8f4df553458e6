/*
 * Describes one shared patient: id, name and age, share start date, message text, inbox id, and
 * the practitioner who shared them.
 */
using Nop.Core.Domain.OnlineNutritionists;

namespace Doctor.Models
{
    public partial class SharedPatientInfoModel
    {
        public int SharedPatientId { get; set; }
        public string SharedPatientFirstName { get; set; }
        public string SharedPatientLastName { get; set; }
        public string SharedPatientAge { get; set; }
        public string ShareStartDate { get; set; }
        public string SharedMessage { get; set; }
        public int SharedMessageInboxId { get; set; }
        /// <summary>
        /// Holds the domain entity itself rather than copies of its fields.
        /// </summary>
        public virtual OnlineNutritionist SharingPractitioner { get; set; }
    }
}
