// Stand-in for the Windows head's PhoneDialer: prints the number it would dial.
using Microsoft.Maui.ApplicationModel.Communication;

namespace Head
{
    public sealed class HeadPhoneDialer : IPhoneDialer
    {
        public bool IsSupported => true;

        public void Open(string number) => Console.WriteLine("[phone] would dial " + number);
    }
}
