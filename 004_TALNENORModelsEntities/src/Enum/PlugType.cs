namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Plug of a car, read from JSON and written back by its exact member name.
    /// </summary>
    public enum PlugType
    {
        Type1,
        Type2,
        TypeE
    }
}
