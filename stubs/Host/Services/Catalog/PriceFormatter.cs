// Stand-in for the host platform's price formatter (handed to the controllers; no member is called).
namespace Nop.Services.Catalog
{
    public interface IPriceFormatter
    {
    }

    public class PriceFormatter : IPriceFormatter
    {
    }
}
