/*
 * Switches the app's culture from a short language code and lists the selectable languages.
 * SetCultureInfo maps the code to a resource culture where a mapping exists, then applies it to
 * the current thread, to new threads, to the generated resources and to Loc. GetLanguageByCode
 * falls back to English for unknown codes.
 */
using Artemis.App.Properties;
using Artemis.App.Services;
using Artemis.Services;
using Microsoft.Extensions.Logging;
using System.Globalization;

namespace Artemis.App.Helpers;

public class CultureTool : ICultureTool
{
    public List<Language> Languages
    {
        get
        {
            return _languages;
        }
    }

    // Mapuje len resource kultúru; samotný kód jazyka zostáva bez zmeny.
    private static readonly Dictionary<string, string> _resourceCultureMap = new(StringComparer.InvariantCultureIgnoreCase)
    {
        ["cs"] = "cs-CZ",
        ["en"] = "en-GB"
    };

    /// <summary>
    /// E.g. cs gives cs-CZ and EN gives en-GB, since the lookup ignores case; sk stays sk, and null
    /// stays null.
    /// </summary>
    public static string ResolveResourceCulture(string code) =>
        code != null && _resourceCultureMap.TryGetValue(code, out var r) ? r : code;

    public bool SetCultureInfo(string code)
    {
        try
        {
            string resourceCode = ResolveResourceCulture(code);
            var culture = new CultureInfo(resourceCode);
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            AppResources.Culture = culture;
            Loc.SetCulture(resourceCode);
        }
        catch
        {
            // Any failure, such as a code that CultureInfo can't parse, is logged and returns
            // false.
            App.Log?.LogWarning("Can't set CultureInfo code:" + code);
            return false;
        }
        return true;
    }

    public Language GetLanguageByCode(string code)
    {
        // The short code must match exactly and with the same case, so pass en, not en-GB.
        Language result = Languages.FirstOrDefault(x => x.Code == code);
        result ??= Languages.FirstOrDefault(x => x.Code == "en"); // default jazyk
        return result;
    }

    public CultureInfo CurrentCulture
    {
        get
        {
            return CultureInfo.CurrentCulture;
        }
    }

    public CultureInfo CurrentUICulture
    {
        get
        {
            return CultureInfo.CurrentUICulture;
        }
    }

    private static readonly List<Language> _languages = new()
    {
        new Language("English", "en"),
        new Language("Slovensky", "sk"),
        new Language("Český", "cs")
    };
}
