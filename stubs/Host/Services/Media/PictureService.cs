// Stand-in for the host platform's picture service: a picture's URL under /Content/Images/Thumbs.
using System.Linq;
using Host;
using Nop.Core.Domain.Media;

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true);
    }

    public class PictureService : IPictureService
    {
        /// <summary>The picture's thumb (of that size when one is given), with its type's extension; "" for a picture the store lacks when no default is wanted.</summary>
        public string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true)
        {
            var picture = HostData.Table<Picture>().FirstOrDefault(p => p.Id == pictureId);
            if (!showDefaultPicture && picture == null)
                return "";
            return "/Content/Images/Thumbs/" + pictureId.ToString("0000000") + (targetSize > 0 ? "_" + targetSize : "") + "." + (picture?.MimeType?.Split('/').Last() ?? "jpeg");
        }
    }
}
