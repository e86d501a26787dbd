/*
 * Creates one shared CSRedis client on the first read of DB, under a lock so that concurrent
 * callers build it only once. The address comes from the redis_address app setting, with
 * "localhost" replaced by the machine's IP when IpHelper returns one. Port 6379, a 50-connection
 * pool and database 0 are then appended. A failed ping or a thrown exception leaves DB null.
 */
using CSRedis;
using System;

namespace ralnoTia.Common
{
    public sealed class CSRedisORM
    {
        private static CSRedisClient instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// Once set, this flag is never cleared, so after one failure every later read returns null
        /// at once and does not retry while the process lives.
        /// </summary>
        private static bool connectionFailed = false;

        public static CSRedisClient DB
        {
            get
            {
                lock (padlock)
                {
                    if (connectionFailed)
                    {
                        return instance;
                    }

                    if (instance == null)
                    {
                        var host = System.Configuration.ConfigurationManager.AppSettings["redis_address"];
                        string connstr;
                        if (host.Contains("localhost"))
                        {
                            string ipAddress = IpHelper.GetLocalIPAddress();
                            if (!string.IsNullOrEmpty(ipAddress))
                            {
                                host = host.Replace("localhost", ipAddress);
                            }
                        }

                        connstr = $"{host}:6379,password=,poolsize=50,defaultDatabase=0";

                        try
                        {
                            instance = new CSRedisClient(connstr);
                            // A ping that answers false counts as a failure, just like a thrown
                            // exception.
                            if (!instance.Ping())
                            {
                                instance = null;
                                connectionFailed = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Redis 连接失败: " + ex.Message);
                            instance = null;
                            connectionFailed = true;
                        }
                    }

                    return instance;
                }
            }
        }
    }
}
