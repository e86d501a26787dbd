/*
 * Numbers form types starting at one, so Group is 1, Item 3 and Course 9.
 */
using System;

namespace ralnoTia.Enum
{
    public static class FormSlug
    {
        public enum Types
        {
            Group = 1,
            Category,
            Item,
            Variants,
            ModifyCategory,
            Modify,
            Addon,
            Section,
            Course
        }
    }
}
