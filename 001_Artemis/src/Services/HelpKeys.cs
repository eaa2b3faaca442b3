namespace Artemis.Services
{
    /// <summary>
    /// Key references of the program's help pages on the web (opened through the web's /go?key= address).
    /// </summary>
    public static class HelpKeys
    {
        /// <summary>Key of the guides; a page of the guides adds its slug.</summary>
        public const string Guides = "pokladna2.navody";

        public static string ForSlug(string slug) => Guides + "." + slug;
    }
}
