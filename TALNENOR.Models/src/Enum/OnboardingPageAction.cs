namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Choice made on a tour page. None is the value before any choice, so the first choice is
    /// always a change.
    /// </summary>
    public enum OnboardingPageAction
    {
        None,
        Ok,
        Cancel
    }
}
