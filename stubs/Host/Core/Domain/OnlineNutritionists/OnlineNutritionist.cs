// Stand-in for the host platform's practitioner record of a customer, with its session types, topics and locations.
using System.Collections.Generic;
using System.Linq;
using Host;
using Nop.Core.Domain.Customers;

namespace Nop.Core.Domain.OnlineNutritionists
{
    public class OnlineNutritionist : BaseEntity
    {
        public bool Active { get; set; }
        public int CustomerId { get; set; }
        public Customer Customer { get; set; }
        public string FullName => Customer?.FullName;
        /// <summary>An OnlineNutritionistStatus value.</summary>
        public int AvailableStatus { get; set; }
        public int? ProfessionalTitleId { get; set; }
        public ProfessionalTitle ProfessionalTitle { get; set; }
        public int? SignaturePictureId { get; set; }
        public int? PictureId { get; set; }
        public ICollection<OnlineNutritionistSessionMapping> OnlineNutritionistSessionMappings =>
            HostData.Table<OnlineNutritionistSessionMapping>().Where(m => m.OnlineNutritionistId == Id).ToList();
        public ICollection<OnlineNutritionistLocationMapping> OnlineNutritionistLocationMapping =>
            HostData.Table<OnlineNutritionistLocationMapping>().Where(m => m.OnlineNutritionistId == Id).ToList();
    }

    public enum OnlineNutritionistStatus
    {
        Available = 10,
        Busy = 20
    }

    public class ProfessionalTitle : BaseEntity
    {
        public string Title { get; set; }
    }

    /// <summary>A kind of session; its Name is a ConsultationType member name.</summary>
    public class OnlineNutritionistSessionType : BaseEntity
    {
        public string Name { get; set; }
    }

    public class OnlineNutritionistSessionMapping : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int OnlineNutritionistSessionTypeId { get; set; }
        public OnlineNutritionistSessionType OnlineNutritionistSessionType { get; set; }
    }

    public class OnlineNutritionistTopic : BaseEntity
    {
        public string Name { get; set; }
    }

    public class OnlineNutritionistTopicMapping : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int OnlineNutritionistTopicId { get; set; }
        public OnlineNutritionistTopic OnlineNutritionistTopic { get; set; }
    }

    public class OnlineNutritionistLocation : BaseEntity
    {
        public string Name { get; set; }
    }

    public class OnlineNutritionistLocationMapping : BaseEntity
    {
        public int OnlineNutritionistId { get; set; }
        public int OnlineNutritionistLocationId { get; set; }
        public OnlineNutritionistLocation OnlineNutritionistLocation { get; set; }
    }

    public class OnlinePractitionerSettings
    {
        public int ConsultationsDaysDifferenceMedicalDocuments { get; set; }
    }
}
