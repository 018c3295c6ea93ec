// Stand-in for the place provider (autocomplete and place details) that the missing Android map
// search view calls: a few named places with their coordinates, found by a part of their name.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TALNENOR.Models.Places;
using TALNENOR.ViewModels.ViewModels.Common.Modal;

namespace TALNENOR.ConsoleHost
{
    public static class Places
    {
        private static readonly GeolocatedPlaceInfo[] known =
        {
            new GeolocatedPlaceInfo { PlaceId = "hotel-de-ville", Description = "Hôtel de Ville, Paris", Latitude = 48.8566, Longitude = 2.3522 },
            new GeolocatedPlaceInfo { PlaceId = "bastille", Description = "Place de la Bastille, Paris", Latitude = 48.8532, Longitude = 2.3691 },
            new GeolocatedPlaceInfo { PlaceId = "montparnasse", Description = "Gare Montparnasse, Paris", Latitude = 48.8421, Longitude = 2.3219 },
            new GeolocatedPlaceInfo { PlaceId = "porte-maillot", Description = "Porte Maillot, Paris", Latitude = 48.878, Longitude = 2.283 },
            new GeolocatedPlaceInfo { PlaceId = "bellecour", Description = "Place Bellecour, Lyon", Latitude = 45.7578, Longitude = 4.832 },
        };

        /// <summary>
        /// The places whose name holds the text (case and accents ignored), as the view hands them
        /// to the search screen.
        /// </summary>
        public static List<ItemMapSearchViewModel> Search(string text) => known
            .Where(p => text.Length > 0 && CultureInfo.InvariantCulture.CompareInfo.IndexOf(p.Description, text, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0)
            .Select(p => new ItemMapSearchViewModel { Model = new PlaceInfo { PlaceId = p.PlaceId, Description = p.Description } })
            .ToList();

        /// <summary>
        /// As the view does: once a place is chosen, its coordinates are looked up and handed back.
        /// </summary>
        public static void Join(MapSearchViewModel search)
        {
            search.PropertyChanged += async (s, e) =>
            {
                var place = known.FirstOrDefault(p => p.PlaceId == search.SelectedPlaceId);
                if (e.PropertyName == nameof(MapSearchViewModel.SelectedPlaceId) && place != null)
                    await search.CoordSelectedItemCommand.ExecuteAsync(place);
            };
        }
    }
}
