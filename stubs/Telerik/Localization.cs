// Stand-in for the CMS host's assemblies, which can't be had: localization (the localization
// manager with settable settings, its configuration section, and multi-language strings).
// Plain in-memory code, written from the callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Telerik.Localization.Configuration;

namespace Telerik.Localization
{
    /// <summary>
    /// The site's localization settings and the current culture. The persistence mode is the one
    /// of <see cref="Telerik.Localization.Configuration.ConfigHelper.Handler"/>; the default culture
    /// is kept here. Both can be set.
    /// </summary>
    public static class LocalizationManager
    {
        private static readonly object sync = new object();
        private static CultureInfo defaultCulture = CultureInfo.GetCultureInfo("en-US");

        /// <summary>How localized content is stored (Database by default).</summary>
        public static PersistenceMode PersistenceMode
        {
            get { return ConfigHelper.Handler.PersistenceMode; }
            set { ConfigHelper.Handler.PersistenceMode = value; }
        }

        /// <summary>The site's default culture ("en-US" unless set); never null.</summary>
        public static CultureInfo DefaultCulture
        {
            get { lock (sync) { return defaultCulture; } }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                lock (sync) { defaultCulture = value; }
            }
        }

        /// <summary>True when the current thread's UI culture is the default culture (or the invariant culture).</summary>
        public static bool IsDefaultCulture
        {
            get
            {
                CultureInfo ui = CultureInfo.CurrentUICulture;
                return ui.LCID == DefaultCulture.LCID || ui.LCID == CultureInfo.InvariantCulture.LCID;
            }
        }

        /// <summary>Gives the culture of the LCID when the site supports it: the site supports every specific or neutral culture.</summary>
        public static bool TryGetCulture(int lcid, out CultureInfo culture)
        {
            culture = null;
            CultureInfo found;
            try
            {
                found = CultureInfo.GetCultureInfo(lcid);
            }
            catch (ArgumentException)
            {
                return false;
            }

            if (found.LCID == DefaultCulture.LCID)
            {
                culture = found;
                return true;
            }

            if (found.Equals(CultureInfo.InvariantCulture))
            {
                return false;
            }
            culture = found;
            return true;
        }
    }

    /// <summary>
    /// A string with values in several languages. Text form: the default value, followed by
    /// a value per language, each introduced by its two-letter code in brackets, e.g.
    /// "Home[de]Startseite[fr]Accueil".
    /// </summary>
    public class LanguageStringSet
    {
        private static readonly Regex marker = new Regex(@"\[([A-Za-z]{2})\]", RegexOptions.CultureInvariant);

        private readonly string value;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private LanguageStringSet(string value)
        {
            this.value = value;
        }

        /// <summary>The default value.</summary>
        public string Value
        {
            get { return value; }
        }

        /// <summary>The value for the two-letter language code, or null when there is none.</summary>
        public string GetValue(string twoLetterLanguage)
        {
            string result;
            if (twoLetterLanguage != null && values.TryGetValue(twoLetterLanguage, out result))
            {
                return result;
            }
            return null;
        }

        public static LanguageStringSet Parse(string text)
        {
            if (text == null)
            {
                return new LanguageStringSet(null);
            }

            MatchCollection matches = marker.Matches(text);
            if (matches.Count == 0)
            {
                return new LanguageStringSet(text);
            }

            LanguageStringSet result = new LanguageStringSet(text.Substring(0, matches[0].Index));
            for (int i = 0; i < matches.Count; i++)
            {
                int start = matches[i].Index + matches[i].Length;
                int end = i + 1 < matches.Count ? matches[i + 1].Index : text.Length;
                result.values[matches[i].Groups[1].Value] = text.Substring(start, end - start);
            }
            return result;
        }
    }
}

namespace Telerik.Localization.Configuration
{
    /// <summary>How localized content is stored.</summary>
    public enum PersistenceMode
    {
        /// <summary>Each language has its own content rows.</summary>
        Database = 0,
        /// <summary>Content is kept under the invariant culture only; translations live elsewhere.</summary>
        Headers = 1,
        /// <summary>Content is kept under the invariant culture only.</summary>
        Static = 2
    }

    /// <summary>The localization configuration section, held in memory with settable values.</summary>
    public class LocalizationSection
    {
        private PersistenceMode persistenceMode = PersistenceMode.Database;

        public PersistenceMode PersistenceMode
        {
            get { return persistenceMode; }
            set { persistenceMode = value; }
        }
    }

    /// <summary>Access to the localization configuration.</summary>
    public static class ConfigHelper
    {
        private static readonly LocalizationSection handler = new LocalizationSection();

        public static LocalizationSection Handler
        {
            get { return handler; }
        }
    }
}
