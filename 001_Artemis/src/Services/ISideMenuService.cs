/*
 * Mirrors the side menu component's three calls and holds a settable component reference.
 */
namespace Artemis.Services
{
    public interface ISideMenuService
    {
        ISideMenuComponent MenuComponent { get; set; }

        void OpenSideMenu();

        void CloseSideMenu();

        bool IsMenuOpen();

    }
}
