// Stand-in for the Windows head's HapticFeedback: this machine has no vibration motor, so it prints the feedback it would give.
using Microsoft.Maui.Devices;

namespace Head
{
    public sealed class HeadHapticFeedback : IHapticFeedback
    {
        public bool IsSupported => true;

        public void Perform(HapticFeedbackType type) => Console.WriteLine("[haptic] " + type);
    }
}
