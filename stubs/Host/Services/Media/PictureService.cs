// Stand-in for the host platform's picture service: a picture's URL under /Content/Images/Thumbs.

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        string GetPictureUrl(int pictureId);
    }

    public class PictureService : IPictureService
    {
        public string GetPictureUrl(int pictureId) => "/Content/Images/Thumbs/" + pictureId.ToString("0000000") + ".jpeg";
    }
}
