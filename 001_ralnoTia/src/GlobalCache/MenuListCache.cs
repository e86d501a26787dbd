/*
 * Keeps in-memory copies of the menu tables as static lists that the rest of the program reads
 * directly: addons, categories, courses, groups, items, variants, sections, modifiers, printers
 * and the link tables between them. Rest reloads every list from the database through FreeSql and
 * replaces each list reference in turn; its own comment says it runs at system start and on menu
 * sync. Until Rest first runs, every list is empty rather than null. The setters share one lock
 * object, which serializes assignments but does not guard reads or changes made to a list's
 * contents.
 */
using FreeSql;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// 菜单缓存
    /// </summary>
    public static class MenuListCache
    {
        #region 私有字段
        /// <summary>
        /// Shared by all nineteen setters; getters never take it, so it only keeps two assignments
        /// from running at the same moment.
        /// </summary>
        private static object lockme = new object();

        /// <summary>
        /// ↓↓↓1插、菜单mod
        /// </summary>
        private static List<MenuAddons> _MenuAddons = new List<MenuAddons>();
        /// <summary>
        /// Backing lists start as empty lists, so code that reads a property before Rest gets zero
        /// rows instead of a null reference; a setter can still store null if a caller passes it.
        /// </summary>
        private static List<MenuCategories> _MenuCategories = new List<MenuCategories>();
        private static List<MenuCategoriesToItems> _MenuCategoriesToItems = new List<MenuCategoriesToItems>();
        private static List<MenuCourse> _MenuCourse = new List<MenuCourse>();
        private static List<MenuGroups> _MenuGroups = new List<MenuGroups>();
        private static List<MenuItems> _MenuItems = new List<MenuItems>();
        private static List<MenuItemToModifies> _MenuItemToModifies = new List<MenuItemToModifies>();
        private static List<MenuItemToHappyHour> _MenuItemToHappyHour = new List<MenuItemToHappyHour>();
        private static List<MenuCategoryToSpecialHour> _MenuCategoryToSpecialHour = new List<MenuCategoryToSpecialHour>();
        private static List<MenuCategoryToModifies> _MenuCategoryToModifies = new List<MenuCategoryToModifies>();
        private static List<MenuItemToPrinters> _MenuItemToPrinters = new List<MenuItemToPrinters>();
        private static List<MenuItemToSections> _MenuItemToSections = new List<MenuItemToSections>();
        private static List<MenuItemVariants> _MenuItemVariants = new List<MenuItemVariants>();
        private static List<MenuSections> _MenuSections = new List<MenuSections>();
        private static List<MenuSectionItems> _MenuSectionItems = new List<MenuSectionItems>();
        private static List<MenuSectionModifies> _MenuSectionModifies = new List<MenuSectionModifies>();
        private static List<ModifyCategories> _ModifyCategories = new List<ModifyCategories>();
        private static List<ModifyItems> _ModifyItems = new List<ModifyItems>();
        private static List<ModifyItemToPrinters> _ModifyItemToPrinters = new List<ModifyItemToPrinters>();


        /// <summary>
        /// Every property follows this same pattern: the getter returns the current list reference
        /// without locking, and the setter swaps the whole reference under lockme. A caller that
        /// kept an earlier returned list still holds the old rows after a swap, and adding to or
        /// removing from a returned list changes the shared cache for every reader.
        /// </summary>
        public static List<MenuAddons> MenuAddons
        {
            get { return _MenuAddons; }
            set
            {
                lock (lockme)
                {
                    _MenuAddons = value;
                }
            }
        }
        public static List<MenuCategories> MenuCategories
        {
            get { return _MenuCategories; }
            set
            {
                lock (lockme)
                {
                    _MenuCategories = value;
                }
            }
        }
        public static List<MenuCategoriesToItems> MenuCategoriesToItems
        {
            get { return _MenuCategoriesToItems; }
            set
            {
                lock (lockme)
                {
                    _MenuCategoriesToItems = value;
                }
            }
        }
        public static List<MenuCourse> MenuCourse
        {
            get { return _MenuCourse; }
            set
            {
                lock (lockme)
                {
                    _MenuCourse = value;
                }
            }
        }
        public static List<MenuGroups> MenuGroups
        {
            get { return _MenuGroups; }
            set
            {
                lock (lockme)
                {
                    _MenuGroups = value;
                }
            }
        }
        public static List<MenuItems> MenuItems
        {
            get { return _MenuItems; }
            set
            {
                lock (lockme)
                {
                    _MenuItems = value;
                }
            }
        }
        public static List<MenuItemToModifies> MenuItemToModifies
        {
            get { return _MenuItemToModifies; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToModifies = value;
                }
            }
        }
        public static List<MenuItemToHappyHour> MenuItemToHappyHour
        {
            get { return _MenuItemToHappyHour; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToHappyHour = value;
                }
            }
        }
        public static List<MenuCategoryToSpecialHour> MenuCategoryToSpecialHour
        {
            get { return _MenuCategoryToSpecialHour; }
            set
            {
                lock (lockme)
                {
                    _MenuCategoryToSpecialHour = value;
                }
            }
        }
        public static List<MenuCategoryToModifies> MenuCategoryToModifies
        {
            get { return _MenuCategoryToModifies; }
            set
            {
                lock (lockme)
                {
                    _MenuCategoryToModifies = value;
                }
            }
        }
        public static List<MenuItemToPrinters> MenuItemToPrinters
        {
            get { return _MenuItemToPrinters; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToPrinters = value;
                }
            }
        }
        public static List<MenuItemToSections> MenuItemToSections
        {
            get { return _MenuItemToSections; }
            set
            {
                lock (lockme)
                {
                    _MenuItemToSections = value;
                }
            }
        }
        public static List<MenuItemVariants> MenuItemVariants
        {
            get { return _MenuItemVariants; }
            set
            {
                lock (lockme)
                {
                    _MenuItemVariants = value;
                }
            }
        }
        public static List<MenuSections> MenuSections
        {
            get { return _MenuSections; }
            set
            {
                lock (lockme)
                {
                    _MenuSections = value;
                }
            }
        }
        public static List<MenuSectionItems> MenuSectionItems
        {
            get { return _MenuSectionItems; }
            set
            {
                lock (lockme)
                {
                    _MenuSectionItems = value;
                }
            }
        }
        public static List<MenuSectionModifies> MenuSectionModifies
        {
            get { return _MenuSectionModifies; }
            set
            {
                lock (lockme)
                {
                    _MenuSectionModifies = value;
                }
            }
        }
        public static List<ModifyCategories> ModifyCategories
        {
            get { return _ModifyCategories; }
            set
            {
                lock (lockme)
                {
                    _ModifyCategories = value;
                }
            }
        }
        public static List<ModifyItems> ModifyItems
        {
            get { return _ModifyItems; }
            set
            {
                lock (lockme)
                {
                    _ModifyItems = value;
                }
            }
        }
        public static List<ModifyItemToPrinters> ModifyItemToPrinters
        {
            get { return _ModifyItemToPrinters; }
            set
            {
                lock (lockme)
                {
                    _ModifyItemToPrinters = value;
                }
            }
        }
        #endregion

        #region 数据初始化和刷新
        /// <summary>
        /// 影响底层数据空间，系统初始化和菜单同步时调用
        /// </summary>
        public static void Rest()
        {

            #region 影响底层数据空间，系统初始化和菜单同步时调用
            // IncludeMany also pulls each addon's Language collection, so cached addons carry
            // their translations without a later query. The tables are reloaded in this fixed
            // sequence with one locked assignment each, so while Rest runs a reader may see some
            // lists already new and others still old. If any query throws, the lists assigned
            // before it keep their new rows and the rest keep their previous rows.
            MenuAddons = MySqlORM.DB.Select<MenuAddons>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            // In FreeSql each OrderBy call appends to the ORDER BY, so rows are sorted by Sort
            // first and Id only breaks ties: rows (Sort 2, Id 3), (Sort 1, Id 9) and (Sort 1, Id
            // 4) come back as Id 4, Id 9, Id 3.
            MenuCategories = MySqlORM.DB.Select<MenuCategories>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            // Link tables such as this one are loaded without IncludeMany, so their rows carry
            // only their own columns.
            MenuCategoriesToItems = MySqlORM.DB.Select<MenuCategoriesToItems>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuCourse = MySqlORM.DB.Select<MenuCourse>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuGroups = MySqlORM.DB.Select<MenuGroups>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            // Items load two child collections, Language and HappyHour, so each cached item
            // carries its happy-hour rows; MenuItemToHappyHour below is also cached separately as
            // a flat list.
            MenuItems = MySqlORM.DB.Select<MenuItems>().IncludeMany(m => m.Language)
            .IncludeMany(m => m.HappyHour)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();



            // Item-to-modifier links are cached flat; matching them to items and modifiers is left
            // to whoever reads these lists.
            MenuItemToModifies = MySqlORM.DB.Select<MenuItemToModifies>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuItemToHappyHour = MySqlORM.DB.Select<MenuItemToHappyHour>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();


            MenuCategoryToSpecialHour = MySqlORM.DB.Select<MenuCategoryToSpecialHour>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuCategoryToModifies = MySqlORM.DB.Select<MenuCategoryToModifies>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuItemToPrinters = MySqlORM.DB.Select<MenuItemToPrinters>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuItemToSections = MySqlORM.DB.Select<MenuItemToSections>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            // Variants, sections, section items, section modifiers, modifier categories and
            // modifier items all bring their Language rows along, like the categories above.
            MenuItemVariants = MySqlORM.DB.Select<MenuItemVariants>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuSections = MySqlORM.DB.Select<MenuSections>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuSectionItems = MySqlORM.DB.Select<MenuSectionItems>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            MenuSectionModifies = MySqlORM.DB.Select<MenuSectionModifies>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            ModifyCategories = MySqlORM.DB.Select<ModifyCategories>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            ModifyItems = MySqlORM.DB.Select<ModifyItems>().IncludeMany(m => m.Language)
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();

            // Last list reloaded; once this assignment finishes, every property points at rows
            // read during this call.
            ModifyItemToPrinters = MySqlORM.DB.Select<ModifyItemToPrinters>()
            .OrderBy(s => s.Sort)
            .OrderBy(s => s.Id).ToList();
            #endregion
        }
        #endregion

    }
}
