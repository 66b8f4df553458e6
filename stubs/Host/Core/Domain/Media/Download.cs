// Stand-in for the host platform's stored file.
using System;

namespace Nop.Core.Domain.Media
{
    public class Download : BaseEntity
    {
        public Guid DownloadGuid { get; set; }
        public string Filename { get; set; }
        /// <summary>With the dot, e.g. ".pdf".</summary>
        public string Extension { get; set; }
        public string ContentType { get; set; }
        public byte[] DownloadBinary { get; set; }
    }
}
