/*
 * Pairs the system language keys with a list of SystemLanguageModel entries, each holding a
 * language and its list of system entries.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Models.SystemLanguages
{
    public class LanguageModel
    {
        public List<LanguageSystemKeys> LanguageSystemKeys { get; set; }

        public List<SystemLanguageModel> SystemLanguageModel { get; set; }
    }

    public class SystemLanguageModel
    {
        public Languages Languages { get; set; }

        public List<LanguageSystemLists> LanguageSystemLists { get; set; }
    }
}
