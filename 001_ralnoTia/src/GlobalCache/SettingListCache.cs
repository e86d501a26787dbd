/*
 * Keeps process-wide, in-memory copies of the setting tables so other code can read them without
 * querying the database. Each table has a public static list field with a property over it. The
 * property's setter takes a shared lock while it swaps the list reference, and the getter reads
 * without locking. Rest reloads every list from the database through MySqlORM.DB, replacing each
 * one in turn. It then derives CommonCache.IsItemPriceWithCdp from the config options it has just
 * loaded. The lists start empty, so readers see no entries until Rest has run.
 */
using System.Collections.Generic;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;

namespace ralnoTia.GlobalCache
{
    /// <summary>
    /// Static, so the whole process shares one copy of every list.
    /// </summary>
    public static class SettingListCache
    {
        /// <summary>
        /// One lock object is shared by every setter in this class, so two reference swaps never
        /// run at the same moment; it does not guard reads or changes to a list's contents.
        /// </summary>
        private static object lockme = new object();
        /// <summary>
        /// The backing fields start as empty lists rather than null, so reading a property before
        /// Rest runs gives an empty list and not a null reference.
        /// </summary>
        public static List<SettingCashDrawerLists> _SettingCashDrawerLists = new List<SettingCashDrawerLists>();
        public static List<SettingConfigLists> _SettingConfigLists = new List<SettingConfigLists>();
        public static List<SettingConfigOptions> _SettingConfigOptions = new List<SettingConfigOptions>();
        public static List<SettingDiscountLists> _SettingDiscountLists = new List<SettingDiscountLists>();
        public static List<SettingPrinterFormats> _SettingPrinterFormats = new List<SettingPrinterFormats>();
        public static List<SettingPrinterLists> _SettingPrinterLists = new List<SettingPrinterLists>();
        public static List<SettingPrinterTemplates> _SettingPrinterTemplates = new List<SettingPrinterTemplates>();
        public static List<SettingStationLists> _SettingStationLists = new List<SettingStationLists>();
        public static List<SettingStationOptions> _SettingStationOptions = new List<SettingStationOptions>();
        public static List<SettingTaxLists> _SettingTaxLists = new List<SettingTaxLists>();
        public static List<SettingTerminalLists> _SettingTerminalLists = new List<SettingTerminalLists>();
        public static List<SettingTickets> _SettingTickets = new List<SettingTickets>();
        public static List<SettingTipsLists> _SettingTipsLists = new List<SettingTipsLists>();
        public static List<SettingTipsExtraLists> _SettingTipsExtraLists = new List<SettingTipsExtraLists>();
        public static List<SettingDistanceFee> _SettingDistanceFee = new List<SettingDistanceFee>();
        public static List<SettingGratuityFee> _SettingGratuityFee = new List<SettingGratuityFee>();
        public static List<SettingServiceFee> _SettingServiceFee = new List<SettingServiceFee>();
        public static List<SettingMenuType> _SettingMenuType = new List<SettingMenuType>();
        public static List<SettingVirtualCredit> _SettingVirtualCredit = new List<SettingVirtualCredit>();
        /// <summary>
        /// Each property below follows one pattern: the getter hands out the current list object
        /// itself, and the setter replaces the whole reference under lockme. A caller that got the
        /// list earlier keeps the old object after a replacement.
        /// </summary>
        public static List<SettingCashDrawerLists> SettingCashDrawerLists
        {
            get { return _SettingCashDrawerLists; }
            // The lock only orders writers. A getter running during a swap returns either the old
            // or the new list, because reading a reference is atomic.
            set { lock (lockme) { _SettingCashDrawerLists = value; } }
        }
        public static List<SettingConfigLists> SettingConfigLists
        {
            get { return _SettingConfigLists; }
            set { lock (lockme) { _SettingConfigLists = value; } }
        }
        public static List<SettingConfigOptions> SettingConfigOptions
        {
            get { return _SettingConfigOptions; }
            set { lock (lockme) { _SettingConfigOptions = value; } }
        }
        public static List<SettingDiscountLists> SettingDiscountLists
        {
            get { return _SettingDiscountLists; }
            set { lock (lockme) { _SettingDiscountLists = value; } }
        }
        public static List<SettingPrinterFormats> SettingPrinterFormats
        {
            get { return _SettingPrinterFormats; }
            set { lock (lockme) { _SettingPrinterFormats = value; } }
        }
        public static List<SettingPrinterLists> SettingPrinterLists
        {
            get { return _SettingPrinterLists; }
            set { lock (lockme) { _SettingPrinterLists = value; } }
        }
        public static List<SettingPrinterTemplates> SettingPrinterTemplates
        {
            get { return _SettingPrinterTemplates; }
            set { lock (lockme) { _SettingPrinterTemplates = value; } }
        }
        public static List<SettingStationLists> SettingStationLists
        {
            get { return _SettingStationLists; }
            set { lock (lockme) { _SettingStationLists = value; } }
        }
        public static List<SettingStationOptions> SettingStationOptions
        {
            get { return _SettingStationOptions; }
            set { lock (lockme) { _SettingStationOptions = value; } }
        }
        public static List<SettingTaxLists> SettingTaxLists
        {
            get { return _SettingTaxLists; }
            set { lock (lockme) { _SettingTaxLists = value; } }
        }
        public static List<SettingTerminalLists> SettingTerminalLists
        {
            get { return _SettingTerminalLists; }
            set { lock (lockme) { _SettingTerminalLists = value; } }
        }
        public static List<SettingTickets> SettingTickets
        {
            get { return _SettingTickets; }
            set { lock (lockme) { _SettingTickets = value; } }
        }
        public static List<SettingTipsLists> SettingTipsLists
        {
            get { return _SettingTipsLists; }
            set { lock (lockme) { _SettingTipsLists = value; } }
        }
        public static List<SettingTipsExtraLists> SettingTipsExtraLists
        {
            get { return _SettingTipsExtraLists; }
            set { lock (lockme) { _SettingTipsExtraLists = value; } }
        }
        public static List<SettingDistanceFee> SettingDistanceFee
        {
            get { return _SettingDistanceFee; }
            set { lock (lockme) { _SettingDistanceFee = value; } }
        }
        public static List<SettingGratuityFee> SettingGratuityFee
        {
            get { return _SettingGratuityFee; }
            set { lock (lockme) { _SettingGratuityFee = value; } }
        }
        public static List<SettingServiceFee> SettingServiceFee
        {
            get { return _SettingServiceFee; }
            set { lock (lockme) { _SettingServiceFee = value; } }
        }
        public static List<SettingMenuType> SettingMenuType
        {
            get { return _SettingMenuType; }
            set { lock (lockme) { _SettingMenuType = value; } }
        }
        public static List<SettingVirtualCredit> SettingVirtualCredit
        {
            get { return _SettingVirtualCredit; }
            set { lock (lockme) { _SettingVirtualCredit = value; } }
        }

        /// <summary>
        /// Rebuilds the cache by running one query per setting table and assigning each result
        /// through its property, one list at a time, so readers during a reload can see some lists
        /// already new and others still old. If a query throws, Rest stops there: lists already
        /// assigned keep their new contents, the rest keep their previous ones, and the cdp flag is
        /// not recomputed.
        /// </summary>
        public static void Rest()
        {

            // Most tables are queried with ordering on Sort and then on Id, and the list is built
            // from the database in that requested order.
            SettingCashDrawerLists = MySqlORM.DB.Select<SettingCashDrawerLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingConfigLists = MySqlORM.DB.Select<SettingConfigLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            // This list must be loaded before the end of Rest, because the cdp lookup reads
            // SettingConfigOptions through the property and so sees the list assigned here.
            SettingConfigOptions = MySqlORM.DB.Select<SettingConfigOptions>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingDiscountLists = MySqlORM.DB.Select<SettingDiscountLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingPrinterFormats = MySqlORM.DB.Select<SettingPrinterFormats>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingPrinterLists = MySqlORM.DB.Select<SettingPrinterLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            // Templates get no ordering of their own. Each template's Formats collection holds
            // only the formats whose Status is 1, sorted by Sort, so printing code that walks
            // Formats gets just those, in that order.
            SettingPrinterTemplates = MySqlORM.DB.Select<SettingPrinterTemplates>()
                .IncludeMany(t => t.Formats, then => then.Where(s => s.Status == 1).OrderBy(s => s.Sort))
                .ToList();
            SettingStationLists = MySqlORM.DB.Select<SettingStationLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            // Every table is refreshed on each call; Rest has no path that reloads only a subset.
            SettingStationOptions = MySqlORM.DB.Select<SettingStationOptions>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingTaxLists = MySqlORM.DB.Select<SettingTaxLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingTerminalLists = MySqlORM.DB.Select<SettingTerminalLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            // Tickets, and the fee, menu type and virtual credit tables below, are ordered by Id
            // alone, with no Sort step.
            SettingTickets = MySqlORM.DB.Select<SettingTickets>()
                .OrderBy(s => s.Id)
                .ToList();
            SettingTipsLists = MySqlORM.DB.Select<SettingTipsLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingTipsExtraLists = MySqlORM.DB.Select<SettingTipsExtraLists>()
                .OrderBy(s => s.Sort)
                .OrderBy(s => s.Id)
                .ToList();
            SettingDistanceFee = MySqlORM.DB.Select<SettingDistanceFee>()
                .OrderBy(s => s.Id)
                .ToList();
            SettingGratuityFee = MySqlORM.DB.Select<SettingGratuityFee>()
                .OrderBy(s => s.Id)
                .ToList();
            SettingServiceFee = MySqlORM.DB.Select<SettingServiceFee>()
                .OrderBy(s => s.Id)
                .ToList();
            SettingMenuType = MySqlORM.DB.Select<SettingMenuType>()
                .OrderBy(s => s.Id)
                .ToList();
            // The cdp flag is computed after this final query, from the SettingConfigOptions list
            // loaded earlier in this method.
            SettingVirtualCredit = MySqlORM.DB.Select<SettingVirtualCredit>()
                .OrderBy(s => s.Id)
                .ToList();
            //更新metadata cache
            SettingConfigOptions optionObj = SettingConfigOptions.Find(o => o.Title != null && o.Title.ToLower() == "cdp".ToLower());
            // Looks for a config option titled "cdp" (case-insensitive); if it is absent, optionObj
            // is null and the flag stays off. Only the exact lowercase text "true" turns the flag
            // on, so "True" leaves it off.
            CommonCache.IsItemPriceWithCdp = optionObj != null && optionObj.Option == "true" ? true : false;
           
        }
    }
}
