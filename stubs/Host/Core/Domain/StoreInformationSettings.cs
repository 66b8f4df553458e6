// Stand-in for the host platform's store information settings (values from stubs/data.json).
using Nop.Core.Domain.AvailabilitiesSystem;

namespace Nop.Core.Domain
{
    public class StoreInformationSettings
    {
        public int FaviconPictureId { get; set; }
        public bool HidePoweredByNopCommerce { get; set; }
        public SpecialistAvailabilitiesSystem SpecialistAvailabilitiesSystem { get; set; }
    }
}

namespace Nop.Core.Domain.AvailabilitiesSystem
{
    /// <summary>Where the specialists' availabilities are kept.</summary>
    public enum SpecialistAvailabilitiesSystem
    {
        Internal = 0
    }
}
