// Stand-in for the host platform's topic (content page) entity.
namespace Nop.Core.Domain.Topics
{
    public class Topic : BaseEntity
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public bool IncludeInFooterColumn1 { get; set; }
        public bool IncludeInFooterColumn2 { get; set; }
        public bool IncludeInFooterColumn3 { get; set; }
        /// <summary>0 = every store.</summary>
        public int StoreId { get; set; }
    }
}
