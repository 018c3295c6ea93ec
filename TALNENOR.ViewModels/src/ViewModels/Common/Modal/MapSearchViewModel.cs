/*
 * Runs a place-search modal that returns a GeolocatedPlaceInfo to its caller, or null when
 * dismissed. Initialize picks a reference position and loads the recent searches from the cache,
 * and these are shown until SetItems supplies results. Results get a leading "use my location"
 * entry; choosing it closes the modal with the user's position. Choosing any other entry sets
 * SelectedPlaceId and records the entry in the cached recent-search list. CoordSelectedItemCommand
 * closes the modal with a place given directly.
 */
using TALNENOR.Content.Translations;
using TALNENOR.Interop.Logics;
using TALNENOR.Models.Common;
using TALNENOR.Models.Enum;
using TALNENOR.Models.Places;
using TALNENOR.ViewModels.Helpers;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TALNENOR.ViewModels.ViewModels.Common.Modal
{
    public class MapSearchViewModel : BaseViewModel, IMvxViewModelResult<GeolocatedPlaceInfo>
    {
        #region Statics

        /// <summary>
        /// Upper bound on the cached recent-search list.
        /// </summary>
        private const int SavedSearchesCount = 10;

        #endregion
        /// <summary>
        /// Fallback position from configuration, used as FromLocation when the user has no known
        /// position.
        /// </summary>
        private readonly Coordinates configPosition = new()
        {
            Latitude = ConfigurationProvider.DefaultMapGeolocationLatitude,
            Longitude = ConfigurationProvider.DefaultMapGeolocationLongitude
        };

        public List<ItemMapSearchViewModel> ResultItems
        {
            get => resultItems;
            private set => SetProperty(ref resultItems, value);
        }

        public string SelectedPlaceId
        {
            get => selectedPlaceId;
            set => SetProperty(ref selectedPlaceId, value);
        }

        public Coordinates FromLocation { get; set; }

        public MvxAsyncCommand<GeolocatedPlaceInfo> CoordSelectedItemCommand =>
            coordSelectedItemCommand ??= new MvxAsyncCommand<GeolocatedPlaceInfo>(CoordSelectedItemCommandExecute);

        public MvxAsyncCommand<ItemMapSearchViewModel> SelectedItemSearchChangedCommand =>
            selectedItemSearchChangedCommand ??=
                new MvxAsyncCommand<ItemMapSearchViewModel>(SelectedItemSearchChanged);

        private MvxAsyncCommand<ItemMapSearchViewModel> selectedItemSearchChangedCommand;
        private MvxAsyncCommand<GeolocatedPlaceInfo> coordSelectedItemCommand;

        private readonly IUserLogic userLogic;
        private string selectedPlaceId;
        private List<ItemMapSearchViewModel> resultItems;
        private List<ItemMapSearchViewModel> savedSearches;

        public MapSearchViewModel(IUserLogic userLogic)
        {
            this.userLogic = userLogic;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            FromLocation = userLogic.HasUserPosition ? userLogic.UserPosition : configPosition;
            // Null here means nothing has been cached yet; it is replaced by an empty list so that
            // SetItems and the save step can rely on a list.
            savedSearches = await CacheHandler.Get<List<ItemMapSearchViewModel>>(CacheKeys.LastMapSearchs);

            if (savedSearches is null)
                savedSearches = new List<ItemMapSearchViewModel>();

            ResultItems = savedSearches;
        }

        public void SetItems(List<ItemMapSearchViewModel> items, bool isSavedSearch = false)
        {
            // The location entry is inserted into the caller's own list, so that list now holds
            // one extra item at index 0.
            if (items?.Count > 0 && !isSavedSearch)
            {
                items.Insert(0,
                    new ItemMapSearchViewModel
                    {
                        Model = new PlaceInfo
                        {
                            Description = Resources.MapSearch_Label_FirstItem
                        },
                        ItemStatus = MapSearchItemStatus.LocationUser
                    });
            }
            else if (items?.Count is 0 or null)
            {
                // An empty or missing result set falls back to the recent searches.
                items = savedSearches;
            }

            ResultItems = items;
        }

        protected override Task CloseViewModelCommandExecute()
        {
            return NavigationService.Close(this, null as GeolocatedPlaceInfo);
        }

        private async Task SelectedItemSearchChanged(ItemMapSearchViewModel selectedItemSearch)
        {
            if (selectedItemSearch.ItemStatus is MapSearchItemStatus.LocationUser)
            {
                // Without a user position the tap does nothing and the modal stays open.
                if (userLogic.HasUserPosition)
                {
                    var placeResult = new GeolocatedPlaceInfo
                    {
                        Description = selectedItemSearch.Model.Description,
                        Latitude = userLogic.UserPosition.Latitude,
                        Longitude = userLogic.UserPosition.Longitude
                    };

                    await NavigationService.Close(this, placeResult);
                }
            }
            else
            {
                SelectedPlaceId = selectedItemSearch.Model.PlaceId;
                // Marks the entry as a recent search, so it shows that status when reloaded from
                // the cache.
                selectedItemSearch.ItemStatus = MapSearchItemStatus.LastSearch;

                // Works on a copy, so the list loaded in Initialize is not modified here.
                var newSavedSearchs = savedSearches?.ToList();
                newSavedSearchs.Insert(0, selectedItemSearch);
                // Trimming happens before duplicates are removed, so the saved list can end up
                // shorter than ten. With ten saved entries including place A, choosing A again
                // gives 11, then 10 after trimming, then 9 once the older A is dropped.
                if (newSavedSearchs.Count > SavedSearchesCount)
                    newSavedSearchs = newSavedSearchs.Take(SavedSearchesCount).ToList();

                // GroupBy keeps groups in order of first appearance and First takes the earliest,
                // so the newest copy of each place stays and the list stays newest-first.
                var distinctItems = newSavedSearchs.GroupBy(x => x.Model.PlaceId)
                    .Select(y => y.First())
                    .ToList();

                await CacheHandler.Save(CacheKeys.LastMapSearchs, distinctItems);
            }
        }

        private async Task CoordSelectedItemCommandExecute(GeolocatedPlaceInfo obj)
        {
            await NavigationService.Close(this, obj);
        }
    }
}
