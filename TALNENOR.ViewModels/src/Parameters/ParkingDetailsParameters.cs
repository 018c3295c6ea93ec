using TALNENOR.Models.Entities.Parkings;
using TALNENOR.ViewModels.ViewModels.Common;

namespace TALNENOR.ViewModels.Parameters
{
    public class ParkingDetailsParameters
    {
        /// <summary>
        /// Dates picked before opening the details, passed along unchanged.
        /// </summary>
        public DateTimePickerDataContext DateTimePickerDataContext { get; set; }

        public ParkingPreview ChoosenParking { get; set; }

        public string DistanceFromParking { get; set; }

        /// <summary>
        /// Permet d'activer l'animation de la page depuis le home
        /// </summary>
        public bool CustomAnimation { get; set; }
    }
}
