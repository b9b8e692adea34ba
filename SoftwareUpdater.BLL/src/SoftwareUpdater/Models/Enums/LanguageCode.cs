namespace SoftwareUpdater.Models.Enums
{
    /// <summary>
    /// The languages that Settings offers; en is an alias of EnglishUS.
    /// </summary>
    public enum LanguageCode
    {
        EnglishUS = 0,
        en = EnglishUS,
        GermanGermany,
        ItalianItaly,
        SpanishSpain,
        FrenchFrance,
        Indonesian,
        Japanese,
        Dutch,
        Polish,
        PortugueseBrazil,
        Russian,
        Turkish,
        ChineseTraditional,
        ChineseSimplified
    }
}
