using Microsoft.Extensions.DependencyInjection;

namespace MiroLix.Helpers
{
    /// <summary>
    /// The app's service provider, set once by MauiProgram after the app is built.
    /// </summary>
    public static class ServiceHelper
    {
        public static IServiceProvider Services { get; private set; }

        public static void Initialize(IServiceProvider serviceProvider)
        {
            Services = serviceProvider;
        }

        public static T GetService<T>()
        {
            return Services.GetService<T>();
        }
    }
}
