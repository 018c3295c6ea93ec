/*
 * Receives the public hours of a parking as its navigation parameter and flattens them into one
 * list of display items, using ToItems on each hour.
 */
using TALNENOR.Models.Entities.Parkings;
using TALNENOR.Models.Prices;
using TALNENOR.ViewModels.Extensions;
using TALNENOR.ViewModels.Parameters;
using TALNENOR.ViewModels.ViewModels.Base;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace TALNENOR.ViewModels.ViewModels.Parkings
{
    public class ParkingsPricesViewModel : BaseViewModel, IMvxViewModel<List<PublicHour>>
    {
        #region Instance Fields

        /// <summary>
        /// The list is created up front so that Prepare can append to it directly.
        /// </summary>
        private List<PublicHourItem> publicHourItems = new List<PublicHourItem>();

        #endregion
        #region Instance Properties

        public List<PublicHourItem> PublicHourItems
        {
            get
            {
                return publicHourItems;
            }
            set
            {
                SetProperty(ref publicHourItems, value);
            }
        }
        #endregion

        /// <summary>
        /// Items are added to the existing list in hour order, so the setter never runs and the
        /// change is raised by hand. A null argument leaves the list empty and raises nothing.
        /// </summary>
        public void Prepare(List<PublicHour> publicHours)
        {
            if (publicHours != null)
            {
                foreach (PublicHour publicHour in publicHours)
                {
                    PublicHourItems.AddRange(publicHour.ToItems());
                }
                RaisePropertyChanged(() => PublicHourItems);
            }
        }
    }
}
