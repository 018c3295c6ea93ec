/*
 * Declares a PreserveAttribute that can be placed on types and members, with AllMembers and
 * Conditional flags; Xamarin's linker honours any attribute with this name.
 */
namespace TALNENOR.ViewModels.RefitInternalGenerated
{
#pragma warning disable
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.AttributeUsageAttribute(global::System.AttributeTargets.Class | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Constructor | global::System.AttributeTargets.Method | global::System.AttributeTargets.Property | global::System.AttributeTargets.Field | global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        //
        // Fields
        //
        public bool AllMembers;
        /// <summary>
        /// For the linker, AllMembers keeps every member of the marked type, and Conditional keeps
        /// the member only if its type is kept.
        /// </summary>
        public bool Conditional;
    }
#pragma warning restore
}

#pragma warning disable
namespace TALNENOR.ViewModels.RefitInternalGenerated
{
}
#pragma warning restore
