namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Page of the filter screen a characteristic is listed on, read from JSON in camelCase.
    /// </summary>
    public enum FilterCharacteristicType
    {
        Type,
        Detail
    }
}
