namespace Artemis.Shared.Services
{
    /// <summary>
    /// Makes the ids the program hands out.
    /// </summary>
    public static class GuidService
    {
        public static Guid NewGuid() => Guid.NewGuid();
    }
}
