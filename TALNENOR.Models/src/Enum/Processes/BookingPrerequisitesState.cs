namespace TALNENOR.Models.Enum.Processes
{
    /// <summary>
    /// Steps checked before a booking, in order; CheckLoggedState is the first step and the default.
    /// </summary>
    public enum BookingPrerequisitesState
    {
        CheckLoggedState,
        CheckIfUserHasPhone,
        CheckIfUserHasAddress,
        CheckIfUserHasCar
    }
}
