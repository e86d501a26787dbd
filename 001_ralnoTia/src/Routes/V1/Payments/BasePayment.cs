/*
 * Declares an empty route class that derives from BaseRoute and registers no routes in its
 * constructor.
 */
using SimpleHttp;
using FreeSql;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using ralnoTia.Entity.Order;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1.Payments
{
    public class BasePayment : BaseRoute
    {
        public BasePayment()
        {
        }
    }
}
