/*
 * Contract for asynchronous confirmation dialogs that return a boolean answer, with an optional
 * title.
 */
namespace Artemis.Services;

public interface IDialogService
{
    Task<bool> ShowConfirmDialog(string title, string message);

    Task<bool> ShowConfirmDialog(string message);
}
