/*
 * Holds which tab is selected in the specialist messages navigation.
 */
namespace Doctor.Models.Messages
{
    public partial class SpecialistMessageNavigationModel
    {
        public SpecialistMessageNavigationTabEnum SelectedTab { get; set; }
    }
}
