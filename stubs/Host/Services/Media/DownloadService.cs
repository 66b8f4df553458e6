// Stand-in for the host platform's download service, over the in-memory store.
using System;
using System.Linq;
using Host;
using Nop.Core.Domain.Media;

namespace Nop.Services.Media
{
    public interface IDownloadService
    {
        Download GetDownloadById(int downloadId);
        Download GetDownloadByGuid(Guid downloadGuid);
        void InsertDownload(Download download);
    }

    public class DownloadService : IDownloadService
    {
        public Download GetDownloadById(int downloadId) => HostData.Table<Download>().FirstOrDefault(d => d.Id == downloadId);

        public Download GetDownloadByGuid(Guid downloadGuid) => HostData.Table<Download>().FirstOrDefault(d => d.DownloadGuid == downloadGuid);

        public void InsertDownload(Download download) => HostData.Insert(download);
    }
}
