namespace Artemis.Services
{
    /// <summary>
    /// A language the app offers: its name and its code (e.g. "en").
    /// </summary>
    public class Language
    {
        public Language(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; }
        public string Code { get; }
    }
}
