// Stand-in for the host platform's currency service (handed to the controllers; no member is called).
namespace Nop.Services.Directory
{
    public interface ICurrencyService
    {
    }

    public class CurrencyService : ICurrencyService
    {
    }
}
