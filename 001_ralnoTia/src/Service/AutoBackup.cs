/*
 * A background thread started by the constructor runs the backup loop. Each pass decrypts the
 * "mysql" connection string from configuration, exports the whole database with MySqlBackup to a
 * file in the "mysql" folder under the application base directory, logs any failure, and then
 * sleeps ten hours. Automatic passes name the file after the weekday number, so each weekday's
 * file is overwritten a week later and at most seven automatic files exist. RunBackup reuses Run
 * on its own thread with a timestamped file name. Because the loop condition tests that argument,
 * a named run exports once and ends after the same ten-hour sleep.
 */
using MySql.Data.MySqlClient;
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using ralnoTia.Common;
using uServe.Utils;

namespace ralnoTia.Service
{
    public class AutoBackup
    {
        
        /// <summary>
        /// Start() with no argument hands null to Run, which selects weekday file names and keeps
        /// the loop running. IsBackground lets the process exit without waiting for this thread.
        /// </summary>
        public AutoBackup()
        {
            Thread t = new Thread(this.Run);
            t.Name = "Backup";
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        ///  备份数据库
        /// </summary>
        /// <param name="db_update_fileNameObj"></param>
        private void Run(object db_update_fileNameObj)
        {
            // The loop repeats only while the thread argument is null or an empty string, so
            // automatic runs never end and named runs stop after one pass.
            do
            {
            try
            {
                try
                {
                    // A null or non-string argument becomes "", which selects the weekday file.
                    var db_update_fileName = db_update_fileNameObj as string ?? "";
                    //获取数据库信息
                    string ConnectionString = Encrypt.StringDecrypt(ConfigurationManager.ConnectionStrings["mysql"].ToString());
                    //获取文件路径
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mysql");
                    //自动备份文件名
                    string filePath = Path.Combine(path, ((int)DateTime.Today.DayOfWeek).ToString());
                    //判断是否指定了备份文件名
                    if (db_update_fileName != "")
                    {
                        // 设置 备份文件 名称、路径
                        filePath = db_update_fileName;
                    }
                    // 判断指定目录是否存储，不存在则创建(存储目录不存在,则导出时会报错，导致不能备份数据库)
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                    // The connection, command and backup object are disposed in reverse order even
                    // when the export throws.
                    using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                    {
                        using (MySqlCommand cmd = new MySqlCommand())
                        {
                            using (MySqlBackup mb = new MySqlBackup(cmd))
                            {

                                // 为cmd 赋值
                                cmd.Connection = conn;
                                // 打开 MYSQL 连接
                                conn.Open();
                                // 导出 .sql 文件

                                mb.ExportToFile(filePath);
                                conn.Close();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catching here keeps one failed export from ending the loop; the finally
                    // still applies the sleep.
                    Logger.Exception(ex);
                }
            }
            finally
            {
                //休眠10小时
                Thread.Sleep(TimeSpan.FromHours(10));
            }
            }
            while (string.IsNullOrEmpty(db_update_fileNameObj as string));
        }



        /// <summary>
        ///  在新线程中将数据库备份到带时间戳的 db_update 文件
        /// </summary>
        public void RunBackup()
        {
            //获取文件路径
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mysql");
            //生成需要的文件名
            string db_update_fileName = Path.Combine(path, $"db_update_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.sql");
            //开启新线程执行备份
            Thread t = new Thread(this.Run);
            // This thread is not marked as background. The path is passed as the object argument
            // that Run casts back to string.
            t.Start(db_update_fileName);
        }
    }
}
