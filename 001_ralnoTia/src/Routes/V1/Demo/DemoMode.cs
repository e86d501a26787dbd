/*
 * Toggles a demo copy of the MySQL database, using the Redis key demomoderestaurant as the switch.
 * A POST while the key is unset or 0 clones each table of melravia into melravia_demo, marks the
 * copy with a demomode setting row, switches with USE, sets the key to 1 and broadcasts a Reboot
 * message over the websocket. A POST while the key is 1 drops melravia_demo, switches back, sets
 * the key to 0 and sends the same broadcast. A GET only checks that Redis answers a ping.
 */
using FreeSql.DatabaseModel;
using Newtonsoft.Json;
using SimpleHttp;
using static SimpleHTTP.Common.HttpMethods;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net;
using System.Threading.Tasks;
using ralnoTia.Common;
using static ralnoTia.GlobalCache.WSCache;
using ralnoTia.Models;
using static SimpleHttp.Route;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Demo {
    public class DemoMode : BaseRoute
    {
        private string route;

        public DemoMode()
        {
            route = GetRoutePath(this);
            Add(route, new HttpAction((myRequest, myResponse, data) =>
            {
                string sourceDatabaseName = "melravia";
                string targetDatabaseName = "melravia_demo";
                // Read before the try block, so an exception from this read escapes this handler's
                // catch.
                string checkDemoTag = CSRedisORM.DB.Get("demomoderestaurant");
                try
                {
                    // A missing key counts as demo mode off. A stored value other than null, 0 or
                    // 1 matches neither branch, so the handler sets no status and writes no body.
                    if (checkDemoTag == null || checkDemoTag == "0")
                    {
                        // Each table listed from the source schema is recreated and filled in the
                        // loop below.
                        List<DbTableInfo> tables = DB.DbFirst.GetTablesByDatabase(sourceDatabaseName);

                        // Create the target database if it doesn't exist
                        DB.Ado.ExecuteNonQuery($"CREATE DATABASE IF NOT EXISTS {targetDatabaseName};");

                        // Copy database structure
                        foreach (var table in tables)
                        {
                            DataTable createTableScripts = DB.Ado.ExecuteDataTable($"SHOW CREATE TABLE `{sourceDatabaseName}`.`{table.Name}`;");
                            if (createTableScripts.Rows.Count == 0)
                            {
                                Console.WriteLine($"无法获取表 {table.Name} 的创建语句");
                            }
                            else
                            {
                                string createTableScript = createTableScripts.Rows[0]["Create Table"].ToString();

                                // SHOW CREATE TABLE yields an unqualified CREATE TABLE `name`, so
                                // that prefix is rewritten to point at melravia_demo. The rest of
                                // the script is reused unchanged.
                                createTableScript = createTableScript.Replace(
                                    $"CREATE TABLE `{table.Name}`",
                                    $"CREATE TABLE `{targetDatabaseName}`.`{table.Name}`");
                                // Dropping first lets a repeated POST rebuild each table from
                                // scratch rather than fail on one that already exists.
                                DB.Ado.ExecuteNonQuery($"DROP TABLE IF EXISTS `{targetDatabaseName}`.`{table.Name}`;");
                                DB.Ado.ExecuteNonQuery(createTableScript);

                                // The four language tables are copied whole. Every other table
                                // gets at most 200 rows, and with no ORDER BY, MySQL decides which
                                // 200.
                                string copyData = table.Name == "language_system_lists" || table.Name == "language_lists" || table.Name == "language_system_keys" || table.Name == "languages"?
                                    $"INSERT INTO `{targetDatabaseName}`.`{table.Name}` SELECT * FROM `{sourceDatabaseName}`.`{table.Name}`;" :
                                    $"INSERT INTO `{targetDatabaseName}`.`{table.Name}` SELECT * FROM `{sourceDatabaseName}`.`{table.Name}` LIMIT 200;";
                                DB.Ado.ExecuteNonQuery(copyData);
                            }
                        }

                        // Switch to the target database
                        string changeDatabase = $"USE `{targetDatabaseName}`;";
                        // Upserts the demomode option row in the copy, so a rerun sets type 2 and
                        // status 1 again rather than failing on a duplicate key.
                        DB.Ado.ExecuteNonQuery($@"
                            INSERT INTO `{targetDatabaseName}`.`setting_config_options` (`title`, `type`, `status`, `parent_id`) 
                            VALUES ('demomode', '2', '1', '1') 
                            ON DUPLICATE KEY UPDATE `type`='2', `status`='1';
                        ");
                        DB.Ado.ExecuteNonQuery(changeDatabase);

                        // The key is flipped only after every copy step succeeded. If any step
                        // throws, the key stays unset or 0, and the next POST repeats the whole
                        // copy.
                        CSRedisORM.DB.Set("demomoderestaurant", "1");
                        var res = new {
                            db = targetDatabaseName,
                            DemoMode = "1"
                        };

                        // The broadcast runs on a background task so the HTTP reply is not held
                        // up. A send error is only written to the console and never reaches the
                        // client.
                        Task.Run(() =>
                        {
                            var socketData = new SocketMessage();
                            socketData.Code = -1;
                            socketData.Message = "Reboot";
                            string Data = JsonConvert.SerializeObject(socketData);
                            try
                            {
                                WS.SendMessage(Data);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine($"{e.Message}");
                            }
                        });

                        var responseData = SerializeData(res);

                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(responseData, myRequest, myResponse);
                    }
                    else if (checkDemoTag == "1")
                    {
                        // Drops the whole demo database, so anything written while in demo mode is
                        // discarded.
                        DB.Ado.ExecuteNonQuery($"DROP DATABASE IF EXISTS {targetDatabaseName};");
                        string changeDatabase = $"USE `{sourceDatabaseName}`;";
                        DB.Ado.ExecuteNonQuery(changeDatabase);
                        // As in the other branch, the key changes only once the drop and the USE
                        // have both succeeded.
                        CSRedisORM.DB.Set("demomoderestaurant", "0");
                        var res = new
                        {
                            db = "table deleted",
                            DemoMode = "0"
                        };

                        Task.Run(() => 
                        {
                            var socketData = new SocketMessage();
                            socketData.Code = -1;
                            socketData.Message = "Reboot";
                            string Data = JsonConvert.SerializeObject(socketData);
                            try
                            {
                                WS.SendMessage(Data);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine($"{e.Message}");
                            }
                        });
                        var responseData = SerializeData(res);

                        myResponse.WithContentType("application/json");
                        myResponse.WithCORS();
                        myResponse.WithCode(HttpStatusCode.OK);
                        GZipResponse(responseData, myRequest, myResponse);
                    }
                }
                catch (Exception e) 
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }), ((Method)Method.POST).ToString());

            Add(route, new HttpAction((myRequest, myResponse, data) =>
            {
                try
                {
                    // A false ping is turned into an exception, so a Redis that answers false and
                    // one whose ping throws both end in the same 400 response. Success returns a
                    // serialized empty object.
                    bool connectionResult = CSRedisORM.DB.Ping();
                    if (!connectionResult)
                    {
                        throw new Exception("Redis Not Working");
                    }

                    var responseData = SerializeData(new { });

                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(responseData, myRequest, myResponse);
                }
                catch(Exception e)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }), ((Method)Method.GET).ToString());
        }
    }
}
