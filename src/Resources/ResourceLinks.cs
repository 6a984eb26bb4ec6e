/*
 * Holds fixed names for German and English terms-of-use documents and an icon path as constants.
 */
namespace CalleZo.Resources
{
    public class ResourceLinks
    {
        public const string JalberiaTermsOfUseDE = "CalleZo.Resources.jalberia-terms-use-de.rtf";
        public const string JalberiaTermsOfUseEN = "CalleZo.Resources.jalberia-terms-use-en.rtf";
        public const string JalberiaIcon = "Resources/jalberia-icon.ico";
    }
}
