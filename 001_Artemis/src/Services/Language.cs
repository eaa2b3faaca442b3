namespace Artemis.Services
{
    /// <summary>
    /// A language the program offers: its own name and its culture code.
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
