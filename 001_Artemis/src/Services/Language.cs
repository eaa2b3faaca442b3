namespace Artemis.Services
{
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
