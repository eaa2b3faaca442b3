namespace Artemis.Services
{
    /// <summary>
    /// Keys of the web help pages, resolved by the web's /go?key= address (e.g. "pokladna2.navody").
    /// </summary>
    public static class HelpKeys
    {
        public static string ForSlug(string slug) => "pokladna2." + slug;
    }
}
