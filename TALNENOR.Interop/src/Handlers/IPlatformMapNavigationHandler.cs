namespace TALNENOR.Interop.Handlers
{
    /// <summary>
    /// Parameter order is longitude then latitude, the reverse of the usual spoken order; swapping
    /// them sends the user elsewhere.
    /// </summary>
    public interface IPlatformMapNavigationHandler
    {
        /// <summary>
        /// Methods used to launch map native navigation app with coordonates as parameters to guide user to destination point.
        /// </summary>
        /// <param name="longitude">Destination Longitude</param>
        /// <param name="latitude">Destination Latitude</param>
        bool TryOpenMap(double longitude, double latitude);
    }
}
