/*
 * Wraps the parking endpoints of IParkingService: each method hands a lambda to
 * IServiceLogic.MakeRequest, which runs the call and turns exceptions into error messages on the
 * returned Response instead of throwing. A successful characteristics lookup is cached in
 * FilterCharacteristics. ForceStopSynchro builds one checkout record stamped with the current time
 * and the address from PublicIPFetcher, then posts it through PostSynchroResults. Both
 * synchronisation paths therefore strip underscores from the wallet IP before posting.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using TALNENOR.Interop.Logics;
using TALNENOR.Interop.Services;
using TALNENOR.Logic.Services;
using TALNENOR.Models;
using TALNENOR.Models.Common;
using TALNENOR.Models.Constants;
using TALNENOR.Models.Entities;
using TALNENOR.Models.Entities.Parkings;
using Newtonsoft.Json;
using Refit;
using Refit.Insane.PowerPack.Data;
using ApiResponse = TALNENOR.Models.Entities.ApiResponse;

namespace TALNENOR.Logic.Parkings
{
    public class ParkingLogic : IParkingLogic
    {
        /// <summary>
        /// Shared request runner. No call here passes retry parameters or custom exception
        /// callbacks, so each request is tried once and failures come back only as error messages.
        /// </summary>
        readonly IServiceLogic serviceLogic;
        public List<ParkingPreview> ParkingPreviews { get; set; }
        /// <summary>
        /// Set by GetFilterCharacteristic: the latest successful list, or null after a failed call.
        /// </summary>
        public List<FilterCharacteristic> FilterCharacteristics { get; private set; }

        public ParkingLogic(IServiceLogic serviceLogic)
        {
            this.serviceLogic = serviceLogic;
        }

        public async Task<Response<ParkingsResult>> GetParkings(GetParkingsParameters parkingsParameters, string firebaseUserId = null)
        {
            // SystemConstants.ImageSize is sent with both the list and detail queries.
            // firebaseUserId defaults to null and is passed through unchanged.
            return await serviceLogic.MakeRequest<IParkingService, ParkingsResult>(
                api => api.GetParkings(
                    parkingsParameters, 
                    SystemConstants.ImageSize,
                    firebaseUserId));
        }

        public async Task<Response<Parking>> GetParking(string parkingId, DateParameters dates, string firebaseUserId = null)
        {
            return await serviceLogic.MakeRequest<IParkingService, Parking>(
                api => api.GetParking(
                    parkingId, 
                    dates, 
                    SystemConstants.ImageSize,
                    firebaseUserId));
        }

        public async Task<Response<Parking>> PatchParking(string parkingId, Parking parkingUpdated)
        {
            return await serviceLogic.MakeRequest<IParkingService, Parking>(
                api => api.PatchParking(
                    parkingId,
                    parkingUpdated));
        }

        public async Task<Response<ParkingPrice>> GetParkingPrice(string parkingId, DateParameters dates, string firebaseUserId = null)
        {
            return await serviceLogic.MakeRequest<IParkingService, ParkingPrice>(
                api => api.GetParkingPrice(parkingId, dates, firebaseUserId)); 
        }

        public async Task<Response<List<FilterCharacteristic>>> GetFilterCharacteristic()
        {
            var response = await serviceLogic.MakeRequest<IParkingService, List<FilterCharacteristic>>(
                api => api.GetCharacteristics());
            // A failed call resets the cache to null instead of keeping the previous list, so
            // readers must check for null.
            FilterCharacteristics = response.IsSuccess ? response.Results : null;

            return response;
        }

        public async Task<Response> PostSynchroResults(string fbtoken, string parkingId, string stationId,
            List<CheckoutBody> checkoutBodies)
        {
            // Edits the caller's objects in place: underscores are removed from each WalletIp, and
            // a null WalletIp stays null. A null list throws here, before MakeRequest can catch
            // anything.
            foreach (var checkoutBody in checkoutBodies)
            {
                checkoutBody.WalletIp = checkoutBody.WalletIp?.Replace("_", "");
            }
            // The service result is typed as ApiResponse and is returned as the non-generic
            // Response.
            return await serviceLogic.MakeRequest<IParkingService, ApiResponse>(api =>
                api.PostSyncroResults(fbtoken, parkingId, stationId, checkoutBodies
                ));
        }

        public async Task<Response> ForceStopSynchro(string fbtoken, string parkingId, string stationId, string bookingId,
            double minPower, double maxPower, string calendarPower,
            double energy)
        {
            // Null when every lookup attempt fails; the body is then posted with a null WalletIp.
            var ip = await PublicIPFetcher.GetPublicIP();
            DateTime date = DateTime.Now;
            // With Local kind, the "o" format writes a round-trip timestamp ending in the local
            // UTC offset (for example +02:00) rather than Z.
            date = DateTime.SpecifyKind(date, DateTimeKind.Local);
            CheckoutBody checkoutBody = new CheckoutBody()
            {
                BookingId = bookingId,
                StartDate = date.ToString("o"),
                EndDate = date.ToString("o"),
                WalletIp = ip,
                MinPower = minPower,
                MaxPower = maxPower,
                CalendarPower = calendarPower,
                Energy = energy
            };
            // Reuses PostSynchroResults so this IP gets the same underscore stripping as bulk
            // uploads.
            return await PostSynchroResults(fbtoken, parkingId, stationId, new List<CheckoutBody>() {checkoutBody});
        }
    }
}
