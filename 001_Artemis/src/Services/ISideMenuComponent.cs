/*
 * Side menu contract: open it, close it, ask whether open.
 */
namespace Artemis.Services
{
    public interface ISideMenuComponent
    {
        void OpenSideMenu();

        void CloseSideMenu();

        bool IsMenuOpen();
    }
}
