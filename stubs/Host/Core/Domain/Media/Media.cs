// Stand-in for the host platform's media entities (downloads, pictures) and media settings.
namespace Nop.Core.Domain.Media
{
    public class Download : BaseEntity
    {
        public string Filename { get; set; }
        public string Extension { get; set; }
        public string ContentType { get; set; }
        public byte[] DownloadBinary { get; set; }
    }

    public class Picture : BaseEntity
    {
        public string SeoFilename { get; set; }
        public string MimeType { get; set; }
    }

    public class MediaSettings
    {
    }
}
