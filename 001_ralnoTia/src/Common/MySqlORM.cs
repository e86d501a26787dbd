/*
 * Builds one shared FreeSql MySQL instance on the first read of DB and hooks its command pipeline.
 * The server address is read from INIFileHelper and placed into the {SERVER} placeholder of the
 * decrypted "mysql" connection string. Before each command, a Redis flag picks the database.
 * During auditing, empty Snowflake string keys are filled. After each command, the SQL is logged
 * with its duration. When the command succeeded, the ids of changed OrderLists and OrderPayments
 * rows are mirrored into Redis sets of the same names. Every Redis step is skipped while
 * CSRedisORM.DB is null.
 */
using FreeSql;
using FreeSql.Aop;
using Newtonsoft.Json;
using System.Configuration;
using ralnoTia.Entity.Common;
using System.Linq;
using uServe.Utils;
using System.Collections.Generic;
using System;

namespace ralnoTia.Common
{
    public sealed class MySqlORM
    {
        private static IFreeSql instance = null;
        private static readonly object padlock = new object();
        private static bool isDemoMode = false;

        public static IFreeSql DB
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        // A missing ServerIp reads as an empty string, so the placeholder is
                        // replaced with nothing.
                        string dbServer = INIFileHelper.IniReadValue("SETTING", "ServerIp");
                        string settingUri = Encrypt.StringDecrypt(ConfigurationManager.ConnectionStrings["mysql"].ToString());
                        string conStr = settingUri.Replace("{SERVER}", dbServer);

                        // Auto-sync is off, so entity classes never alter the schema. With no
                        // command parameters, values are written into the SQL text itself, which
                        // is what lets ExtractIdFromSql find literal ids in e.Sql. The monitor
                        // prints each command to the console.
                        instance = new FreeSqlBuilder()
                            .UseConnectionString(DataType.MySql, conStr)
                            .UseAutoSyncStructure(false)
                            .UseMonitorCommand(cmd => Console.WriteLine(cmd.CommandText))
                            .UseNoneCommandParameter(true)
                            .Build();

                        instance.UseJsonMap();

                        // Logging runs first so that failed commands are logged too; the exception
                        // check that follows keeps a failed command from touching the Redis sets.
                        instance.Aop.CurdAfter += (s, e) =>
                        {
                            // SQL日志（慢日志/全语句）
                            LogSql(e);
                            //ERROR 日志 不做后续操作
                            if (e.Exception != null) return;
                            // 同步订单ID到Redis集合（新增功能）
                            SyncOrder(e);
                        };

                        instance.Aop.AuditValue += (s, e) =>
                        {
                            SetSnowflake(e);
                        };

                        // Before each CRUD command the database is chosen from the Redis demo
                        // flag. A missing key or "0" selects melravia, and "1" selects
                        // melravia_demo.
                        instance.Aop.CurdBefore += (s, e) =>
                        {
                            if (CSRedisORM.DB != null)
                            {
                                // Any other value, such as "2", runs no USE statement and leaves
                                // the connection on its current database.
                                string demoStr = CSRedisORM.DB.Get("demomoderestaurant");
                                //如果Redis不存在Demo Mode
                                if (demoStr == null || demoStr == "0")
                                    DB.Ado.ExecuteNonQuery("USE `melravia`;");
                                //如果Demo Mode 开启
                                if (demoStr == "1")
                                    DB.Ado.ExecuteNonQuery("USE `melravia_demo`;");
                            }
                        };
                    }

                    return instance;
                }
            }
        }
        /// <summary>
        /// Only string properties that carry SnowflakeAttribute are touched. A value of null, "" or
        /// "0" is replaced with GetCode(1), while a value already set, such as "123", is kept.
        /// </summary>
        private static void SetSnowflake(AuditValueEventArgs e)
        {
            if (e.Column.CsType == typeof(string) &&
                e.Property.GetCustomAttributes(typeof(SnowflakeAttribute), false).FirstOrDefault() is SnowflakeAttribute snowflakeAttribute)
            {
                // 只有当列类型为 string 且 Value 为 null 或空时赋值
                if (string.IsNullOrEmpty(e.Value?.ToString()) || e.Value?.ToString() == "0")
                    e.Value = SnowflakeID.SnowflakeIDGenerator.GetCode(1); // 设置实际的值
            }
        }
        /// <summary>
        /// Rows are counted only when the result is a sequence of objects, so an affected-row count
        /// or an id gives 0. Stars grade the duration against strict limits: 100ms gives none,
        /// 150ms "*", 600ms "**", 1500ms "***" and 2500ms "****". The last grade also raises the
        /// level from Debug to Info.
        /// </summary>
        public static void LogSql(CurdAfterEventArgs e)
        {
            // 1. 安全获取查询结果数
            var resultEnumerable = e.ExecuteResult as IEnumerable<object>;
            int resultCount = 0;
            if (resultEnumerable != null)
                resultCount = resultEnumerable.Count();

            var ms = e.ElapsedMilliseconds;
            string stars = string.Empty;
            var logLevel = NLog.LogLevel.Debug;

            if (ms > 2000)
            {
                stars = "****";
                logLevel = NLog.LogLevel.Info;
            }
            else if (ms > 1000) stars = "***";
            else if (ms > 500) stars = "**";
            else if (ms > 100) stars = "*";

            Logger.Log(logLevel, $"{stars}[{resultCount}] \"{StringHelper.RemoveEOL(e.Sql)}\" took {ms}ms");
        }
        /// <summary>
        /// Each table is matched by its entity class name. Inserts take their ids from the execute
        /// result and other commands take them from the SQL text. A select also runs the
        /// extraction, but no case of the switch handles it.
        /// </summary>
        private static void SyncOrder(CurdAfterEventArgs e)
        {
            if (CSRedisORM.DB == null) return;
            // 仅处理OrderLists表的增删改
            if (e.EntityType.Name == "OrderLists")
            {
                // 获取有效ID（增删改场景）
                var orderId = e.CurdType == CurdType.Insert
                    ? InsertedIds(e.ExecuteResult)   // 插入取新增的ID
                    : ExtractIdFromSql(e.Sql);        // 修改/删除从SQL解析
                // A command filtered by other columns, or an insert answering a row count, names no id.
                if (orderId.Length == 0) return;

                // 操作Redis集合（以Set存储订单ID）
                switch (e.CurdType)
                {
                    // SAdd ignores ids already in the set, so inserting or updating a listed order
                    // still leaves a single entry.
                    case CurdType.Insert:
                        CSRedisORM.DB.SAdd("OrderLists", orderId); // 添加到集合
                        System.Diagnostics.Debug.WriteLine($"Inserted {e.EntityType.Name} with ID {string.Join(",", orderId)}");
                        break;
                    case CurdType.Update:
                        CSRedisORM.DB.SAdd("OrderLists", orderId); // 确保ID存在（覆盖）
                        System.Diagnostics.Debug.WriteLine($"Update {e.EntityType.Name} with ID {string.Join(",", orderId)}");
                        break;
                    // SRem ignores ids that are not in the set, so deleting a row that was never
                    // listed changes nothing.
                    case CurdType.Delete:
                        CSRedisORM.DB.SRem("OrderLists", orderId); // 从集合移除
                        System.Diagnostics.Debug.WriteLine($"Delete {e.EntityType.Name} with ID {string.Join(",", orderId)}");
                        break;
                }
            }
            // 仅处理OrderPayments表的增删改
            if (e.EntityType.Name == "OrderPayments")
            {
                // 获取有效ID（增删改场景）
                var orderPaymentId = e.CurdType == CurdType.Insert
                    ? InsertedIds(e.ExecuteResult)   // 插入取新增的ID
                    : ExtractIdFromSql(e.Sql);        // 修改/删除从SQL解析
                // A command filtered by other columns, or an insert answering a row count, names no id.
                if (orderPaymentId.Length == 0) return;

                // 操作Redis集合（以Set存储支付ID）
                switch (e.CurdType)
                {
                    case CurdType.Insert:
                        CSRedisORM.DB.SAdd("OrderPayments", orderPaymentId); // 添加到集合
                        System.Diagnostics.Debug.WriteLine($"Inserted {e.EntityType.Name} with ID {string.Join(",", orderPaymentId)}");
                        break;
                    case CurdType.Update:
                        CSRedisORM.DB.SAdd("OrderPayments", orderPaymentId); // 确保ID存在（覆盖）
                        System.Diagnostics.Debug.WriteLine($"Update {e.EntityType.Name} with ID {string.Join(",", orderPaymentId)}");
                        break;
                    case CurdType.Delete:
                        CSRedisORM.DB.SRem("OrderPayments", orderPaymentId); // 从集合移除
                        System.Diagnostics.Debug.WriteLine($"Delete {e.EntityType.Name} with ID {string.Join(",", orderPaymentId)}");
                        break;
                }
            }
        }
        /// <summary>
        /// The new ids of an insert: ExecuteIdentity answers the id and ExecuteInserted the rows. An
        /// affected-row count names no id.
        /// </summary>
        private static object[] InsertedIds(object result) => result switch
        {
            long id => new object[] { id },
            IEnumerable<Entity.Sync.BaseEntity> rows => rows.Select(r => (object)r.Id).ToArray(),
            _ => new object[0]
        };
        // 使用正则表达式提取 id
        private static object[] ExtractIdFromSql(string sql)
        {
            // 匹配 `id` = 数字 或 `id` IN (数字, ...)
            var pattern = @"`id`\s*(?:\=\s*(\d+)|IN\s*\(([\d,\s]+)\))";
            // Group 1 holds a single "= n" id and group 2 holds an IN list, and one of them is
            // always empty. Joining them and splitting on commas gives the ids: "`id` = 42" yields
            // 42 and "`id` IN (3, 5)" yields 3 and 5, as ulong values. The backticks keep a column
            // such as `order_id` from matching.
            return System.Text.RegularExpressions.Regex.Matches(sql, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase)
                .SelectMany(m => (m.Groups[1].Value + m.Groups[2].Value).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Select(id => (object)ulong.Parse(id)).ToArray();
        }
    }
}
