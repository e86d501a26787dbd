using System.Collections.Generic;
using ralnoTia.Common;
using ralnoTia.Entity.Common;

namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// In-memory copy of the language tables. Like the other caches, the setters swap whole lists
    /// under one lock and the getters hand out the stored list itself.
    /// </summary>
    public static class CommonCache
    {
        private static object lockme = new object();
        private static List<LanguageList> _LanguageList = new List<LanguageList>();
        private static List<Languages> _Languages = new List<Languages>();
        private static List<LanguageSystemLists> _LanguageSystemList = new List<LanguageSystemLists>();
        private static List<LanguageSystemKeys> _LanguageSystemKeys = new List<LanguageSystemKeys>();

        /// <summary>Translated names of menu records, found by RefId and FormSlug (Enum.FormSlug.Types).</summary>
        public static List<LanguageList> LanguageList
        {
            get { return _LanguageList; }
            set { lock (lockme) { _LanguageList = value; } }
        }
        public static List<Languages> Languages
        {
            get { return _Languages; }
            set { lock (lockme) { _Languages = value; } }
        }
        /// <summary>System texts per language; KeyTitle and Group are filled in by the caller.</summary>
        public static List<LanguageSystemLists> LanguageSystemList
        {
            get { return _LanguageSystemList; }
            set { lock (lockme) { _LanguageSystemList = value; } }
        }
        public static List<LanguageSystemKeys> LanguageSystemKeys
        {
            get { return _LanguageSystemKeys; }
            set { lock (lockme) { _LanguageSystemKeys = value; } }
        }

        /// <summary>Set from the "cdp" config option when the settings cache loads.</summary>
        public static bool IsItemPriceWithCdp { get; set; }

        /// <summary>
        /// Reloads every language table; called at startup and after a language is written.
        /// </summary>
        public static void Rest()
        {
            LanguageList = MySqlORM.DB.Select<LanguageList>().OrderBy(l => l.Id).ToList();
            Languages = MySqlORM.DB.Select<Languages>().OrderBy(l => l.Sort).OrderBy(l => l.Id).ToList();
            LanguageSystemList = MySqlORM.DB.Select<LanguageSystemLists>().OrderBy(l => l.Id).ToList();
            LanguageSystemKeys = MySqlORM.DB.Select<LanguageSystemKeys>().OrderBy(l => l.Id).ToList();
        }
    }
}
