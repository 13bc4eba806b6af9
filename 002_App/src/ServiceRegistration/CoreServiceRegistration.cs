using App.Updates;
using Microsoft.Extensions.DependencyInjection;

namespace ServiceRegistration
{
    /// <summary>
    /// Extension methods that put the view-state store into the container; these are singletons for
    /// the life of the container.
    /// </summary>
    internal static class CoreServiceRegistration
    {
        /// <summary>
        /// Регистрирует хранилище состояния видов как singleton.
        /// </summary>
        public static void AddCoreSingletons(this IServiceCollection services)
        {
            services.AddSingleton<ViewStateStorage>();
        }
    }
}
