/*
 * Wraps one PlaceInfo map search result in an entity view model and adds a settable
 * MapSearchItemStatus.
 */
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Places;
using TALNENOR.ViewModels.ViewModels.Base;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal
{
    public class ItemMapSearchViewModel : BaseEntityViewModel<PlaceInfo>
    {
        public MapSearchItemStatus ItemStatus { get; set; }
    }
}
