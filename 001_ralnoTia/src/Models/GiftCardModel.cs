/*
 * Carries an order payment, a gift card and one gift card history entry together as a single
 * model.
 */
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;

namespace ralnoTia.Models
{
    public class GiftCardModel
    {
        public OrderPayments OrderPayment { get; set; }

        public GiftCards GiftCard { get; set; }

        public GiftCardHistories GiftCardHistory { get; set; }
    }
}
