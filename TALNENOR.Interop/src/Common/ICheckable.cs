namespace TALNENOR.Interop.Common
{
    /// <summary>
    /// Implemented by objects that validate themselves before use.
    /// </summary>
    public interface ICheckable
    {

        /// <summary>
        /// Check the field that must be checked
        /// </summary>
        /// <returns></returns>
        bool Check();

        /// <summary>
        /// Check if check has detected a problem
        /// </summary>
        /// <returns></returns>
        bool HasValue();
    }
}
