/*
 * Fills process-wide static caches at startup from an encrypted store setting, the database and
 * app settings. InitCache runs the loaders in a fixed order inside one try block. A failure in one
 * loader therefore skips every later one, and the error is logged and shown in a message box.
 * InitOperator catches its own errors, so a database failure there still lets the menus and online
 * order settings load.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using uServe.Utils;
using ralnoTia.GlobalCache;
using ralnoTia.Entity.User;

namespace ralnoTia.Common
{
    public static class InitCacheList
    {
        /// <summary>
        /// Initial  Cache
        /// </summary>
        public static void InitCache()
        {
            try
            {
                InitStoreInfo();
                InitSetting();
                InitCommon();
                InitOperator();
                InitMenus();
                InitOnlineOrder();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                MessageBox.Show(ex.Message);
            }
        }

        public static void InitCommon()
        {
            CommonCache.Rest();
        }

        public static void InitSetting()
        {
            SettingListCache.Rest();
            SystemCache.Rest();
        }

        public static void InitMenus() 
        {
            MenuListCache.Rest();
        }

        /// <summary>
        /// 加载操作员
        /// </summary>
        public static void InitOperator()
        {
            try
            {
                // Both caches are cleared before refilling, so calling this again replaces the
                // user and driver entries rather than duplicating them.
                OperatorCache.Operator.Clear();
                var userList = MySqlORM.DB.Select<UserList>().ToList();
                foreach (var one in userList)
                {
                    OperatorCache.Operator.Add(one);
                }

                DriverCache.Driver.Clear();
                var drivers = MySqlORM.DB.Select<DriverList>().ToList();
                foreach (var one in drivers)
                {
                    DriverCache.Driver.Add(one);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                MessageBox.Show(ex.Message);
            }
        }

        public static void InitStoreInfo()
        {
            // The setting is decrypted and split on '|' with empty entries removed, so an empty
            // field shifts later values down one index. Seven fields are read in order: name,
            // address, option, telphone, latitude, longitude and station count.
            string conf = ConfigurationManager.AppSettings["store"];

            string[] keys = Encrypt.StringDecrypt(conf).Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToArray();
            StoreCache.name = keys[0];
            StoreCache.address = keys[1];
            StoreCache.option = keys[2];
            StoreCache.telphone = keys[3];
            StoreCache.latitude = keys[4];
            StoreCache.longitude = keys[5];
            // A non-numeric seventh field, or fewer than seven fields, throws; under InitCache
            // that stops the remaining loaders.
            StoreCache.station_num = int.Parse(keys[6]);
        }

        public static void InitOnlineOrder()
        {
            // Values are copied as raw strings without checks; a missing key leaves the cache
            // field null.
            OnlineOrderSettingCache.API = ConfigurationManager.AppSettings["api_url"];
            OnlineOrderSettingCache.StoreId = ConfigurationManager.AppSettings["store_id"];
            OnlineOrderSettingCache.Token = ConfigurationManager.AppSettings["token"];
            OnlineOrderSettingCache.StationId = ConfigurationManager.AppSettings["station_id"];
            OnlineOrderSettingCache.OperatorId = ConfigurationManager.AppSettings["operator_id"];

            daldeTroOrderSettingCache.API = ConfigurationManager.AppSettings["daldetro_api_url"];
            daldeTroOrderSettingCache.StoreId = ConfigurationManager.AppSettings["daldetro_store_id"];
            daldeTroOrderSettingCache.Token = ConfigurationManager.AppSettings["daldetro_token"];
            daldeTroOrderSettingCache.StationId = ConfigurationManager.AppSettings["daldetro_station_id"];
            daldeTroOrderSettingCache.OperatorId = ConfigurationManager.AppSettings["daldetro_operator_id"];

            // The Chowly group also carries its own URL and API key, plus two further settings
            // kept as strings.
            ChowlyOrderSettingCache.API = ConfigurationManager.AppSettings["chowly_api_url"];
            ChowlyOrderSettingCache.StoreId = ConfigurationManager.AppSettings["chowly_store_id"];
            ChowlyOrderSettingCache.Token = ConfigurationManager.AppSettings["chowly_token"];
            ChowlyOrderSettingCache.StationId = ConfigurationManager.AppSettings["chowly_station_id"];
            ChowlyOrderSettingCache.OperatorId = ConfigurationManager.AppSettings["chowly_operator_id"];
            ChowlyOrderSettingCache.Url = ConfigurationManager.AppSettings["chowly_url"];
            ChowlyOrderSettingCache.ApiKey = ConfigurationManager.AppSettings["chowly_api_key"];
            ChowlyOrderSettingCache.SavePayment = ConfigurationManager.AppSettings["save_payment"];
            ChowlyOrderSettingCache.AddPickupTip = ConfigurationManager.AppSettings["chowly_add_pickup_tip"];
        }
    }
}
