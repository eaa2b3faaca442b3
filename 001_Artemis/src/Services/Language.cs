namespace Artemis.Services
{
    /// <summary>
    /// A language the app offers: its own name and its culture code.
    /// </summary>
    public class Language
    {
        public Language(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; set; }
        public string Code { get; set; }
    }
}
