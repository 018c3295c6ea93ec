// Stand-in for MvvmCross: namespaces that the app imports without using anything from them.
namespace MvvmCross.Core
{
    internal static class CoreNamespace { }
}

namespace MvvmCross.Logging
{
    internal static class LoggingNamespace { }
}
