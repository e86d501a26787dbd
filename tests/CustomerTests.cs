using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Entity.Order;
using ralnoTia.Entity.SystemSetting;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class CustomerTests
    {
        private readonly ServerFixture f;
        public CustomerTests(ServerFixture fixture) => f = fixture;

        /// <summary>Runs body with cloud sync on for one component, then puts the settings row back.</summary>
        private static void WithCloud(string component, Action body)
        {
            var saved = MySqlORM.DB.Select<SystemCloudSettings>().First();
            var on = new SystemCloudSettings { Id = saved.Id, CloudSyncEnabled = true, MerchantId = "m-tcust", StoreId = "s-tcust", AccessToken = "cloud-token", ConnectedComponentsJson = $"[\"{component}\"]" };
            MySqlORM.DB.Update<SystemCloudSettings>().SetSource(on).ExecuteAffrows();
            try { body(); }
            finally { MySqlORM.DB.Update<SystemCloudSettings>().SetSource(saved).ExecuteAffrows(); }
        }

        [Fact] // J61
        public void SellAndReloadAGiftCard()
        {
            string card = UniqueDigits("GC");
            WithCloud("giftcard", () =>
            {
                f.Json(HttpMethod.Post, "/v1/common/giftcard", new { Card = card, Amount = 50m, Name = "Gift Buyer " + card });
                f.Json(HttpMethod.Post, "/v1/common/giftcard", new { Card = card, Amount = 25m });
            });

            var row = MySqlORM.DB.Select<GiftCards>().Where(g => g.Card == card).First();
            Assert.Equal(75m, row.Amount);
            var history = MySqlORM.DB.Select<GiftCardHistories>().Where(h => h.Card == card).ToList();
            Assert.Equal(new[] { 50m, 75m }, history.OrderBy(h => h.Id).Select(h => h.Balance));

            // The card was created in the cloud under the id kept locally, then updated, with both transactions.
            var cloud = f.Outside.Kept("giftcards").Single(c => (string)c["cardNumber"] == card);
            Assert.Equal(cloud["id"].ToString(), row.CloudId);
            Assert.Equal(75m, (decimal)cloud["balance"]);
            Assert.Equal(new[] { 50m, 25m }, f.Outside.Kept($"giftcards/{row.CloudId}/transactions").Select(t => (decimal)t["amount"]));
            // Listed by name while sync is on, only that card comes back, not every card in the cloud.
            WithCloud("giftcard", () =>
            {
                f.Json(HttpMethod.Post, "/v1/common/giftcard", new { Card = card + "9", Amount = 5m, Name = "Other Buyer" });
                Assert.Equal(card, (string)f.Json(HttpMethod.Get, $"/v1/common/giftcard/1/100/filter?name=Gift%20Buyer%20{card}")["List"].Single()["Card"]);
            });

            // A negative amount is refused and changes nothing.
            Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Post, "/v1/common/giftcard", new { Card = card, Amount = -5m }).StatusCode);
            Assert.Equal(75m, (decimal)f.Json(HttpMethod.Get, $"/v1/common/giftcard/{row.Id}")["Amount"]);

            // A gift card kind for sale is created with a body on the base route, then listed.
            string title = Unique("GL");
            uint kind = (uint)f.Json(HttpMethod.Post, "/v1/common/giftcardlist", new { Title = title, Amount = 50m, Price = 45m })["Id"];
            Assert.Equal(title, (string)f.Json(HttpMethod.Get, "/v1/common/giftcardlist").Single(g => (uint)g["Id"] == kind)["Title"]);
        }

        [Fact] // J62
        public void EnrolALoyaltyMember()
        {
            string phone = UniqueDigits("55");
            JToken member = null;
            WithCloud("loyalty", () => member = f.Json(HttpMethod.Post, "/v1/orders/loyaltycustomer", new { Name = "Ann Lee", Phone = phone, Status = 1 }));

            var row = MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Phone == phone).First();
            Assert.Equal("Ann Lee", row.Name);
            // The member is created in the cloud as a loyalty account, whose id is kept locally.
            var account = f.Outside.Kept("loyalty/account").Single(a => (string)a["customerPhone"] == phone);
            Assert.Equal(("Ann", "Lee"), ((string)account["customerFirstName"], (string)account["customerLastName"]));
            Assert.Equal(account["id"].ToString(), row.CloudId);
            Assert.Equal(phone, (string)f.Json(HttpMethod.Get, $"/v1/orders/loyaltycustomer/{(uint)member["Id"]}")["Phone"]);
            // Listed by a date range while sync is on, a member in the cloud outside that range doesn't come back.
            f.Http.PostAsync(System.Configuration.ConfigurationManager.AppSettings["cloud_base_url"] + "/loyalty/customer", new StringContent(new JObject { ["phone"] = UniqueDigits("58") }.ToString())).Result.EnsureSuccessStatusCode();
            WithCloud("loyalty", () => Assert.Empty(f.Json(HttpMethod.Get, "/v1/orders/loyaltycustomer/1/100/filter?startDate=2000-01-01&endDate=2000-01-01")["List"]));

            // A second member with the same phone is refused.
            var again = f.Send(HttpMethod.Post, "/v1/orders/loyaltycustomer", new { Name = "Other", Phone = phone, Status = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
            Assert.Equal(1, MySqlORM.DB.Select<LoyaltyCustomers>().Where(c => c.Phone == phone).Count());
        }

        [Fact] // J63
        public void LoyaltyRulesArePushedToTheCloud()
        {
            string name = UniqueDigits("Rule");
            var point = f.Json(HttpMethod.Post, "/v1/orders/loyaltyrule", new { Key = "POINT", Name = name, Data = "{\"Points\":3}", Status = 0 });
            var redeem = f.Json(HttpMethod.Post, "/v1/orders/loyaltyrule", new { Key = "REDEEM", Name = name, Data = "{\"Points\":100,\"Value\":5}", Status = 0 });
            uint pointId = (uint)point["Id"], redeemId = (uint)redeem["Id"];
            try
            {
                WithCloud("loyalty", () =>
                {
                    f.Json(HttpMethod.Put, $"/v1/orders/loyaltyrule/{pointId}", point);
                    f.Json(HttpMethod.Put, $"/v1/orders/loyaltyrule/{redeemId}", redeem);
                });

                var rule = f.Outside.Kept("loyalty/rule").Single(r => (string)r["name"] == name);
                Assert.Equal("perdollar(3)", (string)rule["calculationExpression"]);
                Assert.Equal(rule["id"].ToString(), MySqlORM.DB.Select<LoyaltyRules>().Where(r => r.Id == pointId).First().CloudId);
                var reward = f.Outside.Kept("loyalty/reward").Last(r => (string)r["merchantId"] == "m-tcust");
                Assert.Equal((100, 5m), ((int)reward["pointCost"], (decimal)reward["creditAmount"]));
                Assert.True((DateTime)reward["endDate"] > DateTime.UtcNow, "the reward has already ended");
                Assert.Equal(reward["id"].ToString(), MySqlORM.DB.Select<LoyaltyRules>().Where(r => r.Id == redeemId).First().CloudId);
            }
            finally
            {
                f.Json(HttpMethod.Delete, $"/v1/orders/loyaltyrule/{pointId}");
                f.Json(HttpMethod.Delete, $"/v1/orders/loyaltyrule/{redeemId}");
            }
            Assert.False(MySqlORM.DB.Select<LoyaltyRules>().Where(r => r.Id == pointId || r.Id == redeemId).Any());
        }

        [Fact] // J64
        public void DeliveryCustomerWithAddresses()
        {
            string phone = UniqueDigits("77");
            var customer = f.Json(HttpMethod.Post, "/v1/orders/customer", new
            {
                Name = "Dee Livery", Phone = phone,
                Address = new[] { new { Street = "1 Main St", City = "Springfield" } },
            });
            uint id = (uint)customer["Id"];
            f.Json(HttpMethod.Post, "/v1/orders/customaddress", new { Pid = id, Street = "2 Side Rd", City = "Shelbyville" });
            customer["Notes"] = "ring twice";
            customer["Address"] = new JArray();
            f.Json(HttpMethod.Put, $"/v1/orders/customer/{id}", customer);

            var got = f.Json(HttpMethod.Get, $"/v1/orders/customer/{id}");
            Assert.Equal("ring twice", (string)got["Notes"]);
            Assert.Equal(new[] { "1 Main St", "2 Side Rd" }, got["Address"].Select(a => (string)a["Street"]).OrderBy(s => s));
            var found = f.Json(HttpMethod.Get, $"/v1/orders/customer/1/10/filter?phone={phone}");
            Assert.Equal(id, (uint)found["List"].Single()["Id"]);
            // Listed by phone, only this customer's addresses come back.
            f.Json(HttpMethod.Post, "/v1/orders/customaddress", new { Pid = 0, Street = "3 Nobody Ln", City = "Ogdenville" });
            var addresses = f.Json(HttpMethod.Get, $"/v1/orders/customaddress/1/100/filter?phone={phone}");
            Assert.Equal(new[] { id, id }, addresses["List"].Select(a => (uint)a["Pid"]));

            f.Json(HttpMethod.Delete, $"/v1/orders/customer/{id}");
            Assert.False(MySqlORM.DB.Select<Customers>().Where(c => c.Id == id).Any());
            Assert.False(MySqlORM.DB.Select<CustomerAddress>().Where(a => a.Pid == id).Any());
        }
    }
}
