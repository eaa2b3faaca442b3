// Stand-in for the services the Windows head adds to a window's MAUI context: the app's services plus the head's own keyed services (dialogs).
using Microsoft.Extensions.DependencyInjection;

namespace Head
{
    public sealed class HeadServices : IServiceProvider, IKeyedServiceProvider
    {
        readonly IServiceProvider _app;
        readonly IReadOnlyDictionary<(Type, object), object> _keyed;

        public HeadServices(IServiceProvider app, IReadOnlyDictionary<(Type, object), object> keyed)
        {
            _app = app;
            _keyed = keyed;
        }

        public object GetService(Type serviceType) => _app.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            _keyed.TryGetValue((serviceType, serviceKey), out var service) ? service : (_app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for {serviceType} with key {serviceKey}.");
    }
}
