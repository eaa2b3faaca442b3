// Stand-in for the Windows head's application and window handlers: no platform views; the app's Quit() ends the head.
using System.Reflection;
using Microsoft.Maui.Handlers;

namespace Head
{
    public sealed class HeadApplicationHandler : ApplicationHandler
    {
        // Application.Quit() reaches the host as this handler's "Terminate" command.
        public HeadApplicationHandler(Action terminate)
            : base(Mapper, new CommandMapper<IApplication, ApplicationHandler>(CommandMapper) { ["Terminate"] = (h, app, args) => terminate() })
        {
        }

        protected override object CreatePlatformElement() => new object();
    }

    public sealed class HeadWindowHandler : WindowHandler
    {
        protected override object CreatePlatformElement() => new object();

        // MAUI subscribes a window's alert manager only when its page gets a platform handler, which never
        // happens here; like other hosts without page handlers, the head subscribes it when the window connects.
        protected override void ConnectHandler(object platformView)
        {
            base.ConnectHandler(platformView);
            var alerts = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(VirtualView);
            alerts.GetType().GetMethod("Subscribe", Type.EmptyTypes).Invoke(alerts, null);
        }
    }
}
