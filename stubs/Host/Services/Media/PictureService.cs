// Stand-in for the host platform's picture service: the URL of a stored picture's thumb.
using System.Linq;
using Host;
using Nop.Core.Domain.Media;

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        string GetPictureUrl(int pictureId);
    }

    public class PictureService : IPictureService
    {
        public string GetPictureUrl(int pictureId)
        {
            var picture = HostData.Table<Picture>().FirstOrDefault(p => p.Id == pictureId);
            if (picture == null) return "";
            var extension = picture.MimeType == "image/png" ? "png" : "jpeg";
            return "/Content/Images/Thumbs/" + pictureId.ToString("0000000") + "_" + picture.SeoFilename + "." + extension;
        }
    }
}
