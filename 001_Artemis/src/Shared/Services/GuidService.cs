namespace Artemis.Shared.Services
{
    public static class GuidService
    {
        public static Guid NewGuid() => Guid.NewGuid();
    }
}
