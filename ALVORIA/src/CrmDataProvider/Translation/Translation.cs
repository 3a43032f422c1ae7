using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ALVORIA.CrmDataProvider.Translation
{
    /// <summary>
    /// The texts of one language, read from &lt;folder&gt;/&lt;language&gt;.xml
    /// (&lt;texts&gt;&lt;text key="..."&gt;translation&lt;/text&gt;...); a text without translation stays as given.
    /// </summary>
    public class Translation
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public Translation(string folder, string language)
        {
            Language = language;
            var file = string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(language) ? null : Path.Combine(folder, language + ".xml");
            if (file == null || !File.Exists(file)) return;
            foreach (var text in XDocument.Load(file).Root.Elements("text"))
                texts[(string)text.Attribute("key") ?? string.Empty] = text.Value;
        }

        public string Language { get; }

        /// <summary>
        /// The translation of key; else of the "[id]" a default text starts with; else the default
        /// text without that id.
        /// </summary>
        public string TranslateString(string key, string defaultText)
        {
            if (key != null && texts.TryGetValue(key, out var translated)) return translated;
            if (defaultText != null && defaultText.StartsWith("[") && defaultText.IndexOf(']') > 0)
            {
                var end = defaultText.IndexOf(']');
                if (texts.TryGetValue(defaultText.Substring(1, end - 1), out translated)) return translated;
                return defaultText.Substring(end + 1).TrimStart();
            }
            return defaultText;
        }

        /// <summary>
        /// Gives each control (and its children) the translation of its name, where there is one.
        /// </summary>
        public void TranslateControls(IContainer components, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                if (!string.IsNullOrEmpty(control.Name) && texts.TryGetValue(control.Name, out var translated))
                    control.Text = translated;
                TranslateControls(components, control.Controls);
            }
        }
    }
}
