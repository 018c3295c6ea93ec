namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Kind of account, read from JSON in camelCase ("owner"); any other value reads as Customer.
    /// </summary>
    public enum UserType
    {
        Customer,
        Owner
    }
}
