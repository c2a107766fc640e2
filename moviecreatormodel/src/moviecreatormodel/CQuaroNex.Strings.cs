namespace moviecreatormodel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    public partial class CQuaroNex
    {
        private const string LanguageSubKey = "SOFTWARE\\Bellerio\\MovieEditor";
        private const string LanguageValue = "language";
        private const string DefaultLanguage = "EN";

        private readonly Dictionary<string, string> m_localizeStrings = new Dictionary<string, string>();

        /// <summary>
        /// The language the program was installed in (the registry value), EN when none is set.
        /// </summary>
        private static string GetLanguage()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(LanguageSubKey))
            {
                return ((key == null) ? null : key.GetValue(LanguageValue) as string) ?? DefaultLanguage;
            }
        }

        /// <summary>
        /// Reads the string table of the language once; a language without a table reads the English one.
        /// </summary>
        private void LoadLocalizeStrings()
        {
            System.Reflection.Assembly assembly = typeof(CQuaroNex).Assembly;
            Stream stream = assembly.GetManifestResourceStream("moviecreatormodel.Strings." + GetLanguage() + ".txt")
                ?? assembly.GetManifestResourceStream("moviecreatormodel.Strings." + DefaultLanguage + ".txt");
            using (StreamReader reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int sep = line.IndexOf('=');
                    if ((sep > 0) && !line.StartsWith("#", StringComparison.Ordinal))
                    {
                        this.m_localizeStrings[line.Substring(0, sep)] = line.Substring(sep + 1);
                    }
                }
            }
            this.m_bLocalizeStringsLoaded = true;
        }

        /// <summary>
        /// The text of a string id; an id the table lacks gives itself.
        /// </summary>
        public string GetString(string strId)
        {
            if (!this.m_bLocalizeStringsLoaded)
            {
                this.LoadLocalizeStrings();
            }
            string text;
            return this.m_localizeStrings.TryGetValue(strId, out text) ? text : strId;
        }

        /// <summary>
        /// Asks the redirect address and returns the address it points to; "" on failure.
        /// </summary>
        public string GetRedirectURL(string strUrl)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
                request.AllowAutoRedirect = false;
                request.Timeout = 10000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string location = response.Headers[HttpResponseHeader.Location];
                    int status = (int)response.StatusCode;
                    if ((status < 300) || (status >= 400) || String.IsNullOrEmpty(location))
                    {
                        return String.Empty;
                    }
                    return new Uri(request.RequestUri, location).AbsoluteUri;
                }
            }
            catch (Exception e) when (e is WebException || e is UriFormatException || e is ArgumentNullException || e is NotSupportedException || e is System.Security.SecurityException)
            {
                return String.Empty;
            }
        }
    }
}
