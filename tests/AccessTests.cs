/*
 * Checks through the shared server fixture which requests get past the token check. Token-less
 * preflights and some reads pass, while token-less or unknown-token calls are refused.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests
{
    [Collection("server")]
    public class AccessTests
    {
        private readonly ServerFixture f;
        public AccessTests(ServerFixture fixture) => f = fixture;

        [Fact] // J2: the JWT check of Route.Before
        public void RequestsNeedAKnownToken()
        {
            Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Get, "/v1/orders/orderlist/1/10", token: "").StatusCode);
            // A well-formed token for user id 99 is refused, though the test leaves the exact
            // status open. Omitting the token argument uses the fixture's default token, which
            // passes, as does an admin token.
            Assert.NotEqual(HttpStatusCode.OK, f.Send(HttpMethod.Get, "/v1/orders/orderlist/1/10", token: ServerFixture.Token("user", 99)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Get, "/v1/orders/orderlist/1/10").StatusCode);
            Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Get, "/v1/orders/orderlist/1/10", token: ServerFixture.Token("admin", ServerFixture.AdminId)).StatusCode);
        }

        [Fact] // J2: preflight and the GET allow-list of Route.Before
        public void PreflightAndOpenReadsNeedNoToken()
        {
            var preflight = f.Send(HttpMethod.Options, "/v1/orders/orderlist/1/10", token: "");
            Assert.Equal(HttpStatusCode.OK, preflight.StatusCode);
            Assert.Contains("*", preflight.Headers.GetValues("Access-Control-Allow-Origin"));
            Assert.Equal(HttpStatusCode.OK, f.Send(HttpMethod.Get, "/v1/menus/categories", token: "").StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, f.Send(HttpMethod.Put, "/v1/menus/query/categoriesfromitem", "[]", token: "").StatusCode);
        }
    }
}
