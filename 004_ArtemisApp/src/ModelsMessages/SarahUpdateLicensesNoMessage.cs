/*
 * Carries a single int value over the messenger and adds nothing else.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Artemis.App.ModelsMessages
{
    public class SarahUpdateLicensesNoMessage : ValueChangedMessage<int>
    {
        public SarahUpdateLicensesNoMessage(int value) : base(value)
        {
        }
    }
}
