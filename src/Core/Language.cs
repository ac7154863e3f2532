namespace LobbyReactions.Core
{
    // The languages the wheel speaks.
    internal enum Language
    {
        English = 0,
        Russian,
        Spanish,
        Italian,
        Portuguese,
        Japanese,
        German,
        French,
    }

    // The UiLanguage setting: Auto, or one of the languages.
    internal enum LanguageSetting
    {
        Auto = 0,
        English,
        Russian,
        Spanish,
        Italian,
        Portuguese,
        Japanese,
        German,
        French,
    }
}
