namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Kind of an additional cost, read from JSON in camelCase ("booking", "prolongation", "penality").
    /// </summary>
    public enum CostType
    {
        Booking,
        Prolongation,
        Penality
    }
}
