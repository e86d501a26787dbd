using ralnoTia.Entity.Order;

namespace ralnoTia.Common
{
    public static class PaymentFunction
    {
        /// <summary>
        /// After a payment is added, voided or refunded: sums the order's payments that are not
        /// voided (Status -1) and sets the order's Status to 1 (paid) when they cover its Total,
        /// 3 (part paid) when they cover some, else 0, and PaymentStatus to 1 only when paid.
        /// Payments without an order and voided orders are left alone.
        /// </summary>
        public static void CheckPayment(OrderPayments payment)
        {
            if (payment == null || payment.OrderId == 0) return;
            OrderLists order = MySqlORM.DB.Select<OrderLists>().Where(o => o.Id == payment.OrderId).ToOne();
            if (order == null || order.Status == -1) return;
            decimal paid = MySqlORM.DB.Select<OrderPayments>().Where(p => p.OrderId == payment.OrderId && p.Status != -1).Sum(p => p.Paid);
            sbyte status = (sbyte)(paid >= order.Total ? 1 : paid > 0 ? 3 : 0);
            MySqlORM.DB.Update<OrderLists>()
                .Set(o => o.Status, status)
                .Set(o => o.PaymentStatus, (sbyte)(status == 1 ? 1 : 0))
                .Where(o => o.Id == payment.OrderId)
                .ExecuteAffrows();
        }
    }
}
