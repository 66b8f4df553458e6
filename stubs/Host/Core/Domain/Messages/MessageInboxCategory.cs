// Stand-in for the host platform's inbox categories and category types, found by system name.
using System.ComponentModel;

namespace Nop.Core.Domain.Messages
{
    public class MessageInboxCategory : BaseEntity
    {
        public string Name { get; set; }
        /// <summary>A MessageInboxCategoryTypes member name.</summary>
        public string SystemName { get; set; }
        public int DisplayOrder { get; set; }
        public bool Active { get; set; }
        public bool PatientsOnly { get; set; }
        public bool CustomerCanReply { get; set; }
    }

    public class MessageInboxCategoryType : BaseEntity
    {
        public string Name { get; set; }
        /// <summary>A MessageInboxCategoryTypeTypes member name.</summary>
        public string SystemName { get; set; }
        public int DisplayOrder { get; set; }
    }

    /// <summary>System names of the categories; the description is the resource key of the name shown.</summary>
    public enum MessageInboxCategoryTypes
    {
        [Description("Messages.Category.Administrative")] Administrative,
        [Description("Messages.Category.SharedPatient")] SharedPatient,
        [Description("Messages.Category.ConsultationAppointment")] ConsultationAppointment,
        [Description("Messages.Category.SpecialistCommunication")] SpecialistCommunication,
        [Description("Messages.Category.Doctor")] Doctor,
        [Description("Messages.Category.Practitioner")] PRACTITIONER
    }

    /// <summary>System names of the category types.</summary>
    public enum MessageInboxCategoryTypeTypes
    {
        Doctor,
        INFORMATION
    }

    /// <summary>The inbox filters by state; Deleted selects the receiver's bin.</summary>
    public enum MessageInboxState
    {
        [Description("Messages.State.New")] New = 1,
        [Description("Messages.State.Read")] Read = 2,
        [Description("Messages.State.Deleted")] Deleted = 3
    }
}
