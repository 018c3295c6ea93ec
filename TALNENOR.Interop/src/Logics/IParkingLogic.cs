/*
 * Declares parking operations that each return a Response wrapper, alongside preview and filter
 * lists exposed as properties for callers to read.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TALNENOR.Models.Entities.Parkings;
using Refit.Insane.PowerPack.Data;

namespace TALNENOR.Interop.Logics
{
    public interface IParkingLogic
    {
        List<ParkingPreview> ParkingPreviews { get; set; }
        List<FilterCharacteristic> FilterCharacteristics { get; }

        /// <summary>
        /// The firebaseUserId parameter defaults to null, so callers may omit it.
        /// </summary>
        Task<Response<ParkingsResult>> GetParkings(GetParkingsParameters parameters, string firebaseUserId = null);

        Task<Response<Parking>> GetParking(string parkingId, DateParameters dates, string firebaseUserId = null);

        Task<Response<Parking>> PatchParking(string parkingId, Parking parkingUpdated);

        Task<Response<ParkingPrice>> GetParkingPrice(string parkingId, DateParameters dates, string firebaseUserId = null);

        Task<Response<List<FilterCharacteristic>>> GetFilterCharacteristic();

        /// <summary>
        /// Sends a list of checkout bodies for one station of one parking; the Response carries no
        /// payload.
        /// </summary>
        Task<Response> PostSynchroResults(string fbToken, string parkingId, string stationId, List<CheckoutBody> checkoutBodies);

        /// <summary>
        /// Takes the booking to stop together with minimum and maximum power, a calendar string and
        /// an energy amount.
        /// </summary>
        Task<Response> ForceStopSynchro(string fbtoken, string parkingId, string stationId, string bookingId, double minPower, double maxPower, string calendarPower, double energy);
    }
}
