// Stand-in for the Windows head's Flashlight: a torch kept as on/off state and printed when switched.
using Microsoft.Maui.Devices;

namespace Head
{
    public sealed class HeadFlashlight : IFlashlight
    {
        public bool IsOn { get; private set; }

        public Task<bool> IsSupportedAsync() => Task.FromResult(true);

        public Task TurnOnAsync() => Switch(true);

        public Task TurnOffAsync() => Switch(false);

        Task Switch(bool on)
        {
            IsOn = on;
            Console.WriteLine("[flashlight] " + (on ? "on" : "off"));
            return Task.CompletedTask;
        }
    }
}
