/*
 * Holds the fields of a pay request as plain properties.
 */
namespace ralnoTia.Models
{
    public class LivenPayModel
    {
        public string nonce { get; set; }
        public string tab { get; set; }
        public int state { get; set; }
        public int status { get; set; }
        public int requestTime { get; set; }
        public string time { get; set; }
        public decimal billAmount { get; set; }
        /// <summary>
        /// netAmount and tipAmount are typed object, unlike billAmount, so they accept any value
        /// including null.
        /// </summary>
        public object netAmount { get; set; }
        public object tipAmount { get; set; }
        public string customer { get; set; }

    }
}
