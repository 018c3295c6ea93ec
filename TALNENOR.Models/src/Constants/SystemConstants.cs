namespace TALNENOR.Models.Constants
{
    /// <summary>
    /// Values shared by the service calls and the image converters.
    /// </summary>
    public static class SystemConstants
    {
        /// <summary>
        /// Project key that the identity and token services take as their key query.
        /// </summary>
        public const string IdentityKey = "placeholder-identity-key";

        /// <summary>
        /// Screen density of the device; 2 until the platform sets it.
        /// </summary>
        public static double ScreenDensity { get; set; } = 2;

        /// <summary>
        /// Image size letter sent as the size query: "l", "m" or "h".
        /// </summary>
        public static string ImageSize { get; private set; } = "m";

        /// <summary>
        /// Picks the image size for a density, as the image converter does: below 2 is "l",
        /// exactly 2 is "m", above is "h".
        /// </summary>
        public static void DensityToImageSize(double density)
        {
            ImageSize = density < 2 ? "l" : density <= 2 ? "m" : "h";
        }
    }
}
