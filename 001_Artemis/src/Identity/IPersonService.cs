namespace Artemis.Identity
{
    /// <summary>
    /// The signed-in person of the program, as sign-out sees it.
    /// </summary>
    public interface IPersonService
    {
        /// <summary>Nobody is signed in afterwards.</summary>
        void ClearUser();

        /// <summary>Somebody is signed in.</summary>
        bool IsPersonLogin { get; }
    }
}
