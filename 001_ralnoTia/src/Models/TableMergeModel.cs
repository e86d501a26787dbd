/*
 * Groups table ids under a single merge key string.
 */
using System.Collections.Generic;

namespace ralnoTia.Models
{
    public class TableMergeModel
    {
        public string MergeKey { get; set; }

        public List<uint> TableIds { get; set; }
    }
}
