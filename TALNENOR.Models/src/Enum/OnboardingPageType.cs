namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Pages of the first-run tour, in the order they are shown.
    /// </summary>
    public enum OnboardingPageType
    {
        Service,
        PermissionLocalize,
        PermissionNotification
    }
}
