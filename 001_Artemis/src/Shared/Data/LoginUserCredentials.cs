namespace Artemis.Shared.Data
{
    /// <summary>
    /// A successful login: the user and the credentials it got.
    /// </summary>
    public class LoginUserCredentials
    {
        public User User { get; set; }
        public CredentialsTokenBase UserCredentials { get; set; }
    }
}
