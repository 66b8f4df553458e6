// Stand-in for the host platform's pictures and media settings.
namespace Nop.Core.Domain.Media
{
    public class Picture : BaseEntity
    {
        public string SeoFilename { get; set; }
        public string MimeType { get; set; }
    }

    public class MediaSettings
    {
    }
}
