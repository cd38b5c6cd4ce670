/*
 * Exposes App.DependencyLocator both for resolving and, as a mutable resolver, for registering.
 */
namespace Amazon.CloudDrive
{
    public static class Locator
    {
        public static IDependencyResolver Current => App.DependencyLocator;

        public static IMutableDependencyResolver CurrentMutable => App.DependencyLocator;
    }
}
