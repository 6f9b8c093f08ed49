// Stand-in for MAUI's app hosting (Microsoft.Maui.Hosting): the builder collects the app's services, which
// Microsoft.Extensions.DependencyInjection holds, and a host gets the app from the built MauiApp's Services.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp(IServiceProvider services)
    {
        public IServiceProvider Services { get; } = services;

        public static MauiAppBuilder CreateBuilder() => new();
    }

    public sealed class MauiAppBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        /// <summary>
        /// Builds only the services; MAUI's builder also registers handlers and logging.
        /// </summary>
        public MauiApp Build() => new(Services.BuildServiceProvider());
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        // The app is made when a host first asks the services for the Application.
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
        {
            builder.Services.AddSingleton<Application, TApp>();
            return builder;
        }
    }
}
