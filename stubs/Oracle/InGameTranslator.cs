// Plain stand-in for the game's text translation: English only, so every text is its own translation.
/// <summary>
/// The current language is English; a text with no translation comes back as it is.
/// </summary>
public class InGameTranslator
{
    public LanguageID currentLanguage = LanguageID.English;

    public string Translate(string text) => text;

    public class LanguageID : ExtEnum<LanguageID>
    {
        public static readonly LanguageID English = new("English", true);

        public LanguageID(string value, bool register = false) : base(value, register)
        {
        }
    }
}

public static class LocalizationTranslator
{
    /// <summary>
    /// The short name of a language in file paths: its first three letters, "eng" for English.
    /// </summary>
    public static string LangShort(InGameTranslator.LanguageID lang) => lang.value[..3].ToLowerInvariant();
}
