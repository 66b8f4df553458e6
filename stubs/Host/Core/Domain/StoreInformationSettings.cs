// Stand-in for the host platform's store information settings (values from stubs/data.json).
namespace Nop.Core.Domain
{
    public class StoreInformationSettings
    {
    }
}
