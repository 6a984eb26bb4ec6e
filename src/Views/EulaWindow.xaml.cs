/*
 * Loads the terms of use as RTF from an embedded resource into the window's document while the
 * window is built.
 */
using System.IO;
using System.Windows;
using System.Windows.Documents;
using CalleZo.Resources;
using WPFLocalizeExtension.Engine;

namespace CalleZo.Views;

/// <summary>
/// Shows the terms of use in the current language.
/// </summary>
public partial class EulaWindow : WindowBase
{
    public EulaWindow()
    {
        InitializeComponent();
        // Only a culture whose two-letter name is "de" gets the German text; for example "fr" gets
        // English.
        string document = LocalizeDictionary.Instance.Culture.TwoLetterISOLanguageName == "de" ? ResourceLinks.JalberiaTermsOfUseDE : ResourceLinks.JalberiaTermsOfUseEN;
        using Stream stream = typeof(EulaWindow).Assembly.GetManifestResourceStream(document)!;
        new TextRange(TermsDocument.Document.ContentStart, TermsDocument.Document.ContentEnd).Load(stream, DataFormats.Rtf);
    }
}
