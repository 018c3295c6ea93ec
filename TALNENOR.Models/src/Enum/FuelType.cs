namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Fuel of a car, read from JSON by its exact member name; an unknown value reads as Other.
    /// </summary>
    public enum FuelType
    {
        Other,
        Electric,
        Petrol,
        Diesel,
        E85,
        LPG
    }
}
