// Replacement for the WPFLocalizeExtension package (not served here): the chosen culture, and the
// program's Localization resources read in that culture. The XAML binds texts through this
// dictionary's indexer, which is raised again when the culture changes.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    public sealed class LocalizeDictionary : INotifyPropertyChanged
    {
        private const string ResourceSuffix = ".Resources.Localization.resources";

        private CultureInfo _culture = CultureInfo.CurrentUICulture;
        private ResourceManager? _resourceManager;

        public static LocalizeDictionary Instance { get; } = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// When set, a culture change also becomes the culture of the thread that makes it.
        /// </summary>
        public bool SetCurrentThreadCulture { get; set; }

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value;
                if (SetCurrentThreadCulture)
                {
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            }
        }

        public string this[string key] => Extensions.LocExtension.GetLocalizedValue<string>(key);

        /// <summary>
        /// The Localization resources of the first loaded assembly that has them, the program's
        /// own; null until such an assembly is loaded.
        /// </summary>
        internal ResourceManager? ResourceManager
        {
            get
            {
                if (_resourceManager is null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                    {
                        string? name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(ResourceSuffix, StringComparison.Ordinal));
                        if (name is not null)
                        {
                            _resourceManager = new ResourceManager(name[..^".resources".Length], assembly);
                            break;
                        }
                    }
                }

                return _resourceManager;
            }
        }
    }
}

namespace WPFLocalizeExtension.Extensions
{
    public static class LocExtension
    {
        /// <summary>
        /// The value of key in LocalizeDictionary.Instance.Culture, or default when there is none.
        /// </summary>
        public static T GetLocalizedValue<T>(string key)
        {
            Engine.LocalizeDictionary dictionary = Engine.LocalizeDictionary.Instance;
            return dictionary.ResourceManager?.GetObject(key, dictionary.Culture) is T value ? value : default!;
        }
    }
}
