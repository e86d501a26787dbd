/*
 * Query result row joining an item id to one category's id, name and language entries.
 */
using System.Collections.Generic;
using ralnoTia.Entity.Common;

namespace ralnoTia.Models.Query
{
    public class ItemQueryModel
    {
        public uint ItemId { get; set; }

        public uint CategoryId { get; set; }

        public string CategoryName { get; set; }

        public List<LanguageList> CategoryLanguage { get; set; }
    }
}
