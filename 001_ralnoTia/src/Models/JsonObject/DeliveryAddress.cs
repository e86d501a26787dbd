/*
 * Holds one delivery destination: contact fields, a street address split into parts, several
 * free-text note fields, coordinates and a per-address delivery fee.
 */
namespace ralnoTia.Models.JsonObject
{
    public class DeliveryAddress
    {
        public int Id { get; set; }
        public string Phone { get; set; }
        public string Notes { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Optional { get; set; }
        public string OrderNotes { get; set; }
        public string PrivateNotes { get; set; }
        /// <summary>
        /// lat and lng are plain doubles, so an address with no coordinates reads as 0,0 rather
        /// than null.
        /// </summary>
        public double lat { get; set; }
        public double lng { get; set; }
        public decimal DeliveryFee { get; set; }
    }
}
