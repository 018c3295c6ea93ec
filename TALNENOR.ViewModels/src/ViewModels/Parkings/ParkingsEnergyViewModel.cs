/*
 * Declares no members, so all its behaviour comes from BaseViewModel. The parking details screen
 * navigates here.
 */
using TALNENOR.ViewModels.ViewModels.Base;

namespace TALNENOR.ViewModels.ViewModels.Parkings
{
    public class ParkingsEnergyViewModel : BaseViewModel
    {
    }
}
