using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace dranetix.Localizer
{
    /// <summary>
    /// The texts of the chosen language, from the language files shipped in the assembly.
    /// Bound texts follow a change of language at once.
    /// </summary>
    public class Localizer : INotifyPropertyChanged
    {
        private const string DefaultLanguage = "en-US";
        private JObject strings = new JObject();

        public static Localizer Instance { get; } = new Localizer();

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Language { get; private set; } = DefaultLanguage;

        /// <summary>
        /// Loads a language by code such as da-DK; one with no file falls back to en-US.
        /// </summary>
        public void LoadLanguage(string language)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream($"Languages.{language}.json");
            if (stream == null)
            {
                language = DefaultLanguage;
                stream = assembly.GetManifestResourceStream($"Languages.{language}.json")!;
            }

            using (var reader = new StreamReader(stream))
            {
                strings = JObject.Parse(reader.ReadToEnd());
            }
            Language = language;
            dranetix.ViewModels.ViewModelBase.OnUIThread(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            });
        }

        /// <summary>
        /// The text for a key; the key itself when the language has none.
        /// </summary>
        public string this[string key] => (string?)strings[key] ?? key;

        /// <summary>
        /// The text for a key with each {name} replaced by the value of that name in the object.
        /// </summary>
        public string Translate(string key, JObject? replacements = null)
        {
            string text = this[key];
            foreach (var replacement in replacements?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                text = text.Replace("{" + replacement.Name + "}", replacement.Value.ToString());
            }
            return text;
        }
    }
}
