using System;

namespace ralnoTia.Enum
{
    public static class PaymentType
    {
        /// <summary>
        /// 1：CREDIT_CARD 2: CASH 3：GIFT_CARD 4：POINT_CARD 5：COUPON 6: VCREDIT 7: QRPAY 8: EBT
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// Numbers are stored values; 1 is what the batch close matches as card payment.
            /// </summary>
            Credit_Card = 1,
            Cash = 2,
            Gift_Card = 3,
            Point = 4,
            Coupon = 5,
            Virtual_Credit = 6,
            QRCodePay = 7,
            EBT = 8
        }
    }
}
