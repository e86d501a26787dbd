/*
 * Keeps the full user list from the database as one static list that Rest replaces when called. It
 * starts empty, and its setter locks while reads do not.
 */
using FreeSql;
using ralnoTia.Common;
using ralnoTia.Entity.Menus;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace ralnoTia.GlobalCache
{
    public static class OperatorCache
    {
        #region 私有字段
        private static object lockme = new object();

        private static List<Entity.User.UserList> _Operator = new List<Entity.User.UserList>();


        public static List<Entity.User.UserList> Operator
        {
            get { return _Operator; }
            set
            {
                lock (lockme)
                {
                    _Operator = value;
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
            // Loads every row with no filter and no ordering, so row order is whatever the
            // database returns.
            Operator = MySqlORM.DB.Select<Entity.User.UserList>().ToList();
            #endregion
        }
        #endregion

    }
}
