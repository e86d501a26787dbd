/*
 * Deletes OrderKds, OrderKdsItems and OrderKdsItemsAdditionals rows that have Status 1 and are at
 * least one day old, using the shared DB handle.
 */
using System;
using static ralnoTia.Common.MySqlORM;
using ralnoTia.Entity.Order;

namespace ralnoTia.Service
{
    public class RemoveKdsOrderService
    {
        public void Run()
        {
            // Each table is purged in its own statement, in the order shown. A row created at
            // 10:00 Monday qualifies from 10:00 Tuesday.
            DB.Delete<OrderKds>().Where(o => o.Status == 1).Where(o => DateTime.Now >= o.CreatedAt.AddDays(1)).ExecuteAffrows();
            DB.Delete<OrderKdsItems>().Where(o => o.Status == 1).Where(o => DateTime.Now >= o.CreatedAt.AddDays(1)).ExecuteAffrows();
            DB.Delete<OrderKdsItemsAdditionals>().Where(o => o.Status == 1).Where(o => DateTime.Now >= o.CreatedAt.AddDays(1)).ExecuteAffrows();
        }
    }
}
