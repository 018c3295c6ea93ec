namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Icon of a car park characteristic, read from JSON in camelCase.
    /// </summary>
    public enum FilterImageName
    {
        PaymentCard,
        Location,
        SecuritySignal,
        Wheelchair,
        Plug,
        Pin
    }
}
