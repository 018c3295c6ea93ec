namespace TALNENOR.Models.Enum
{
    /// <summary>
    /// Tabs of the main screen; the value is the tab index and the name its title.
    /// </summary>
    public enum TabPage
    {
        Map,
        Favorites,
        Reservation,
        Compte
    }
}
