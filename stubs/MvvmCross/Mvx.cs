// Stand-in for MvvmCross: the process-wide entry point to the IoC container.
namespace MvvmCross
{
    public static class Mvx
    {
        // A host that starts the app again (or a test) sets a fresh provider: Mvx.IoCProvider = new MvxIoCProvider().
        public static IoC.IMvxIoCProvider IoCProvider { get; set; } = new IoC.MvxIoCProvider();
    }
}
