namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// How a map search result is shown. Results from the place search keep the default value;
    /// the user's position and recent searches are marked by the search screen.
    /// </summary>
    public enum MapSearchItemStatus
    {
        Available,
        OutOfService,
        NonBookable,
        LocationUser,
        LastSearch
    }
}
