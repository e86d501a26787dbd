using System;

namespace ralnoTia.Enum
{
    public static class OrderType
    {
        /// <summary>
        /// Type of order 1: dine-in 2: carry-out 3: pickup 4: delivery 5: walk-in 6: Drive-Thru 7: Retail 8: Online Pick Up 9: Online Delivery
        /// </summary>
        public enum Types
        {
            /// <summary>
            /// Numbers 1 to 9 are stored values; the comment calls 2 carry-out where the member
            /// name is To_Go.
            /// </summary>
            Dine_In = 1,
            To_Go = 2,
            Pick_Up = 3,
            Delivery = 4,
            Walk_In = 5,
            Drive_Thru = 6,
            Retail = 7,
            Online_Pick_Up = 8,
            Online_Delivery = 9

        }
    }
}
