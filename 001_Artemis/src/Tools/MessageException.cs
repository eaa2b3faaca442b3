namespace Tools
{
    /// <summary>
    /// An error whose message is meant for the user: the operation was refused, nothing broke.
    /// </summary>
    public class MessageException : Exception
    {
        public MessageException(string message) : base(message)
        {
        }
    }
}
