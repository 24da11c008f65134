using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// Stores application settings that are local to this machine, such as where your documents live.
    /// </summary>
    public class LocalSettings
    {
        /// <summary>
        /// The private constructor forces use of FromFile, which always starts from the defaults.
        /// </summary>
        private LocalSettings()
        {
            // defaults
            this.DocumentsFolder = ApplicationConstants.SkuSettings.DefaultDocumentsFolder;
        }

        public string DocumentsFolder { get; set; }

        public static LocalSettings FromFile(string file)
        {
            var ret = new LocalSettings();

            // A missing file gives the defaults.
            if (!File.Exists(file))
                return ret;

            try
            {
                // DTD processing is prohibited and no resolver is set, so the file can't pull in
                // external content.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(file, readerSettings))
                {
                    XDocument doc = XDocument.Load(reader);
                    var settings = doc.Element("settings");
                    // If the root element is missing, the null dereference is caught below and the
                    // defaults are kept.
                    var documentsFolder = settings.Element("documentsFolder");
                    if (documentsFolder != null)
                        ret.DocumentsFolder = documentsFolder.Value;
                }
            }
            catch
            {
                // if any exception occurs, just treat the file as if it was blank
            }

            return ret;
        }
    }
}
