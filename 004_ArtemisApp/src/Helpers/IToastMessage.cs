namespace Artemis.App.Helpers;

/// <summary>
/// The platform's short-lived toast message.
/// </summary>
public interface IToastMessage
{
    void ToastAlert(string message, bool longAlert);
}
