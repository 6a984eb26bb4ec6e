/*
 * Converts between the Language enum and two-letter ISO codes, and applies a chosen language to
 * the WPF localization engine. SetLanguage builds a CultureInfo from the forward map and throws
 * ArgumentException for an unmapped language. The reverse map serves code lookups and has to be
 * kept in step with the forward map by hand.
 */
using System;
using WPFLocalizeExtension.Engine;
using System.Collections.Generic;
using CalleZo.Enums;
using System.Globalization;

namespace CalleZo.Helpers;

public static class LanguageSelector
{

    private static readonly Dictionary<Language, string> LanguageToIsoCodeMap = new()
    {
        { Language.English, "en" },
        { Language.German, "de" },
    };

    private static readonly Dictionary<string, Language> IsoCodeToLanguageMap = new()
    {
        { "en", Language.English },
        { "de", Language.German },
    };


    public static void SetLanguage(Language language)
    {
        // This flag is set first so that the Culture assignment below also updates the current
        // thread's culture.
        LocalizeDictionary.Instance.SetCurrentThreadCulture = true;
        LocalizeDictionary.Instance.Culture = GetCultureInfo(language);
    }

    private static CultureInfo GetCultureInfo(Language language)
    {
        if (!LanguageToIsoCodeMap.TryGetValue(language, out var isoCode))
        {
            throw new ArgumentException("Language not supported", nameof(language));
        }

        return new CultureInfo(isoCode);
    }

    /// <summary>
    /// The lookup is case-sensitive, so "EN" fails and leaves language at its default value.
    /// </summary>
    public static bool TryGetLanguageFromIsoCode(string code, out Language language)
        => IsoCodeToLanguageMap.TryGetValue(code, out language);
}
