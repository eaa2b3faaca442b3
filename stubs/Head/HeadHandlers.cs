// Stand-in for the Windows head's application and window handlers: no platform views; the app's Quit() ends the head.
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
    }
}
