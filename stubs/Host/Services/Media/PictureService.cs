// Stand-in for the host platform's picture service: picture URLs from the store's picture rows.
using System.Linq;
using Host;
using Nop.Core;
using Nop.Core.Domain.Media;

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true);
    }

    public class PictureService : IPictureService
    {
        private readonly IWebHelper webHelper;

        public PictureService(IWebHelper webHelper) => this.webHelper = webHelper;

        /// <summary>"images/thumbs/0000012_name_400.png" under the site; a missing picture gives the default one or "".</summary>
        public string GetPictureUrl(int pictureId, int targetSize = 0, bool showDefaultPicture = true)
        {
            var picture = HostData.Table<Picture>().FirstOrDefault(p => p.Id == pictureId);
            if (picture == null)
                return showDefaultPicture ? webHelper.GetStoreLocation() + "images/default-image.png" : "";
            var extension = (picture.MimeType ?? "image/png").Split('/').Last();
            var size = targetSize == 0 ? "" : "_" + targetSize;
            return webHelper.GetStoreLocation() + "images/thumbs/" + picture.Id.ToString("0000000") + "_" + picture.SeoFilename + size + "." + extension;
        }
    }
}
