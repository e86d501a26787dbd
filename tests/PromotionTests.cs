/*
 * Runs the coupon, happy-hour and special-hour routes against the server shared by the "server"
 * collection. Each test creates a record with POST and checks the stored row directly in MySQL
 * through Scalar. It then changes the record with PUT and reads it back through GET, both by id
 * and in the list. Finally it deletes the record and expects a row count of zero. The special-hour
 * test also checks that posting category links replaces the earlier set, and that deleting the
 * special hour removes those links from their own table.
 */
using System;
using System.Linq;
using System.Net.Http;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class PromotionTests
    {
        /// <summary>
        /// One fixture instance is shared by every class in the "server" collection, so rows
        /// written here stay in the same database for later tests.
        /// </summary>
        private readonly ServerFixture f;
        public PromotionTests(ServerFixture fixture) => f = fixture;

        [Fact] // J13
        public void ManageCoupons()
        {
            // Unique appends a dash and the first eight hex digits of a new GUID, for example
            // "CP-" plus eight characters, so the coupon can be found without matching rows from
            // other tests.
            string number = Unique("CP");
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/promotions/couponlist",
                new { CouponNumber = number, CouponType = 1, Name = "Ten off", Value = 10m, Minimum = 50m, StartDate = "2030-01-01T00:00:00", ExpireDate = "2030-02-01T00:00:00", Status = 1 })["Id"];
            // Filtering on both id and number proves that the returned id is this coupon's id. If
            // no row matches, Scalar gives null, Convert.ToDecimal turns that into 0, and the
            // assertion fails.
            Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT value FROM coupons WHERE id=@p0 AND coupon_number=@p1", id, number)));
            Assert.Equal(new DateTime(2030, 2, 1), Convert.ToDateTime(Scalar("SELECT expire_date FROM coupons WHERE id=@p0", id)));
            // The PUT body leaves out Minimum and both dates. Only Value is checked afterwards.
            f.Json(HttpMethod.Put, "/v1/promotions/couponlist/" + id, new { Id = id, CouponNumber = number, CouponType = 1, Name = "Twelve off", Value = 12m, Status = 1 });
            Assert.Equal(12m, (decimal)f.Json(HttpMethod.Get, "/v1/promotions/couponlist/" + id)["Value"]);
            // The list entry is matched by coupon number rather than by id.
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/promotions/couponlist"), x => (string)x["CouponNumber"] == number);
            f.Json(HttpMethod.Delete, "/v1/promotions/couponlist/" + id);
            // Count converts the COUNT(*) scalar to long, so zero means the row is gone from the
            // table.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM coupons WHERE id=@p0", id));
        }

        [Fact] // J14
        public void ManageHappyHours()
        {
            string title = Unique("HH");
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/promotions/happyhour", new { Type = 1, Title = title, Rate = "20", StartTime = "16:00:00", EndTime = "18:30:00", Sort = 1, Status = 1 })["Id"];
            // The direct cast needs the driver to return a TimeSpan, so the text "18:30:00" must
            // have been stored as a time value and not as a string.
            Assert.Equal(new TimeSpan(18, 30, 0), (TimeSpan)Scalar("SELECT end_time FROM promotion_happy_hour_list WHERE id=@p0 AND title=@p1", id, title));
            f.Json(HttpMethod.Put, "/v1/promotions/happyhour/" + id, new { Id = id, Type = 1, Title = title, Rate = "25", StartTime = "16:00:00", EndTime = "19:00:00", Status = 1 });
            var got = f.Json(HttpMethod.Get, "/v1/promotions/happyhour/" + id);
            // Both fields are compared as strings in one tuple: the rate goes from "20" to "25"
            // and the end from 18:30 to 19:00.
            Assert.Equal(("25", "19:00:00"), ((string)got["Rate"], (string)got["EndTime"]));
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/promotions/happyhour"), x => (uint)x["Id"] == id);
            f.Json(HttpMethod.Delete, "/v1/promotions/happyhour/" + id);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM promotion_happy_hour_list WHERE id=@p0", id));
        }

        [Fact] // J15
        public void ManageSpecialHoursAndTheirCategories()
        {
            string title = Unique("SH");
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/promotions/specialhour", new { Type = 2, Title = title, Rate = "10", StartTime = "11:00:00", EndTime = "14:00:00", Status = 1 })["Id"];
            Assert.Equal(title, (string)Scalar("SELECT title FROM promotion_special_hour_list WHERE id=@p0", id));
            f.Json(HttpMethod.Put, "/v1/promotions/specialhour/" + id, new { Id = id, Type = 2, Title = title, Rate = "15", StartTime = "11:00:00", EndTime = "14:00:00", Status = 1 });
            Assert.Equal("15", (string)f.Json(HttpMethod.Get, "/v1/promotions/specialhour/" + id)["Rate"]);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/promotions/specialhour"), x => (uint)x["Id"] == id);

            // Posting the links replaces those of the special hour.
            object Links(params uint[] categories) => new { SpecialHourId = id, SpecialHours = categories.Select(c => new { CategoryId = c, SpecialHourId = id, Sort = 1 }) };
            // The first link set is categories 9101 and 9102.
            f.Json(HttpMethod.Post, "/v1/menus/menucategorytospecialhours", Links(9101, 9102));
            f.Json(HttpMethod.Post, "/v1/menus/menucategorytospecialhours", Links(9102, 9103));
            // After the second post only 9102 and 9103 remain: 9101 is dropped and 9102 is not
            // doubled. Sorting removes any dependence on the order of the answer.
            Assert.Equal(new uint[] { 9102, 9103 }, f.Json(HttpMethod.Get, "/v1/menus/menucategorytospecialhours/" + id).Select(x => (uint)x["CategoryId"]).OrderBy(x => x));

            f.Json(HttpMethod.Delete, "/v1/promotions/specialhour/" + id);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM promotion_special_hour_list WHERE id=@p0", id));
            // Deleting the special hour must also clear its category links, checked straight in
            // the link table.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_category_to_special_hour WHERE special_hour_id=@p0", id));
        }
    }
}
