namespace TALNENOR.Models.Firebase
{
    /// <summary>
    /// Answer of an account deletion; only its success matters.
    /// </summary>
    public class DeleteResult
    {
    }
}
