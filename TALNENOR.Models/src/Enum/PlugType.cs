namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Plug of a car, read from JSON and written back by its exact member name.
    /// </summary>
    public enum PlugType
    {
        // Zero, the value of a missing or unknown plug, names no plug.
        Type2 = 1,
        TypeE
    }
}
