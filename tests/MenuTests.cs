/*
 * Exercises the menu, language and menu-type routes of the running server and checks each result
 * by querying the database directly with Scalar and Count. Items and links are written through the
 * bulk editor route (Batch with Add entries); Item reads the new id back by the item's unique
 * name, and Tree builds an online group, a category and one linked item for the browsing and
 * publishing tests. Names come from Unique so tests sharing one database do not collide. Tests
 * that rewrite rows they did not create, such as courses and take-out prices, first read the
 * existing rows and then resend or restore them.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using MySql.Data.MySqlClient;
using Newtonsoft.Json.Linq;
using ralnoTia.GlobalCache;
using Xunit;
using static Tests.ServerFixture;

namespace Tests
{
    [Collection("server")]
    public class MenuTests
    {
        private readonly ServerFixture f;
        public MenuTests(ServerFixture fixture) => f = fixture;

        /// <summary>
        /// Raw returns the status and the body; the batch succeeds only when the body is exactly
        /// "1". Each entry is converted to JSON on its own before being sent as one array.
        /// </summary>
        private void Batch(params object[] entries) => Assert.Equal("1", f.Raw(HttpMethod.Patch, "/v1/batch/bbuffet", new JArray(entries.Select(JToken.FromObject))).Item2);

        /// <summary>
        /// Builds one bulk entry whose model is the full entity type name under ralnoTia.Entity and
        /// whose command is ADD.
        /// </summary>
        private static object Add(string model, object data) => new { model = "ralnoTia.Entity." + model, data, command = "ADD" };

        /// <summary>A menu item written through the bulk editor; returns its id.</summary>
        private uint Item(string name, decimal price, string code = null)
        {
            Batch(Add("Menus.MenuItems", new { Name = name, Price = price, ItemCode = code, Status = 1, IsOnline = 1, Sort = 1 }));
            // The bulk route gives back no id, so the item is found by its name, which Unique
            // keeps to one row.
            return Convert.ToUInt32(Scalar("SELECT id FROM menu_items WHERE name=@p0", name));
        }

        /// <summary>An online group with one category holding one item, made through the menu routes.</summary>
        private (uint group, uint category, uint item, string itemName) Tree()
        {
            var group = f.Json(HttpMethod.Post, "/v1/menus/group", new { Name = Unique("G"), Status = 1, IsOnline = 1 });
            uint g = (uint)group["Id"];
            // The category route takes a lists array and answers with an array, so the new
            // category is its first element.
            var cats = f.Json(HttpMethod.Post, "/v1/menus/category", new { lists = new[] { new { GroupId = g, Name = Unique("C"), Status = 1, IsOnline = 1 } } });
            uint c = (uint)cats[0]["Id"];
            string name = Unique("I");
            uint i = Item(name, 10m);
            // Links the item to the category through the join entity; without this link the
            // category has no items.
            Batch(Add("Menus.MenuCategoriesToItems", new { CategoryId = c, ItemId = i, Sort = 1 }));
            return (g, c, i, name);
        }

        [Fact] // J1
        public void ServeTheWebAppAndDisplayPages()
        {
            // The web root is the fileFolder setting taken relative to the test's base directory,
            // created if it is absent.
            string www = Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["fileFolder"]);
            Directory.CreateDirectory(www);
            string probe = Unique("probe") + ".txt", index = Path.Combine(www, "index.html");
            File.WriteAllText(Path.Combine(www, probe), "tmenu file");
            // index.html is written only if absent and is never deleted, whereas the probe file is
            // removed in finally.
            if (!File.Exists(index)) File.WriteAllText(index, "<html>app</html>");
            try
            {
                // A browser asks for the app's files and display pages without a token.
                Assert.Equal((HttpStatusCode.OK, "tmenu file"), f.Raw(HttpMethod.Get, "/" + probe, token: ""));
                // Both /dual and / must answer with the content of index.html.
                Assert.Equal((HttpStatusCode.OK, File.ReadAllText(index)), f.Raw(HttpMethod.Get, "/dual", token: ""));
                Assert.Equal((HttpStatusCode.OK, File.ReadAllText(index)), f.Raw(HttpMethod.Get, "/", token: ""));
                // Nothing outside fileFolder is served (sent raw: HttpClient would drop the "..").
                var uri = new Uri(ServerFixture.Api);
                using var tcp = new TcpClient(uri.Host, uri.Port);
                // The path goes out as raw bytes so the ".." reaches the server; Connection: close
                // makes the server end the stream, which lets ReadToEnd return.
                tcp.GetStream().Write(Encoding.ASCII.GetBytes($"GET /../ralnoTia.dll.config HTTP/1.1\r\nHost: {uri.Host}\r\nConnection: close\r\n\r\n"));
                Assert.DoesNotContain("<configuration>", new StreamReader(tcp.GetStream()).ReadToEnd());
            }
            finally { File.Delete(Path.Combine(www, probe)); }
        }

        [Fact] // J3
        public void BrowseTheMenu()
        {
            var (g, c, i, name) = Tree();
            var groups = f.Json(HttpMethod.Get, "/v1/menus/menulists");
            // Single at each level fails if the group or the category is missing or listed twice.
            var category = groups.Single(x => (uint)x["Id"] == g)["CategoryLists"].Single(x => (uint)x["Id"] == c);
            Assert.Equal(name, (string)category["Items"].Single()["Name"]);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/menus/group/" + g)["CategoryLists"], x => (uint)x["Id"] == c);
            Assert.Equal(i, (uint)f.Json(HttpMethod.Get, "/v1/menus/dbitem/bycagegory/" + c).Single()["Id"]);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/cache/cachecategorylist"), x => (uint)x["Id"] == c);
            // Given an array of item ids, the route returns the item's category links, here just
            // one.
            Assert.Equal(c, (uint)f.Json(HttpMethod.Put, "/v1/menus/query/categoriesfromitem", new[] { i }).Single()["CategoryId"]);

            // One category is read with its items, and all of its item links are listed.
            Assert.Equal(i, (uint)f.Json(HttpMethod.Get, "/v1/menus/category/" + c)["Items"].Single()["Id"]);
            uint second = Item(Unique("I"), 5m);
            Batch(Add("Menus.MenuCategoriesToItems", new { CategoryId = c, ItemId = second, Sort = 2 }));
            // The links are sorted by item id, and the expected pair holds as long as the second
            // item's id is larger than the first's.
            Assert.Equal(new[] { i, second }, f.Json(HttpMethod.Get, "/v1/menus/menucategorytoitem/" + c).Select(x => (uint)x["ItemId"]).OrderBy(x => x));
        }

        [Fact] // J4
        public void ManageMenuGroupsAndCategories()
        {
            string gName = Unique("G");
            // The translation goes in the Language list and is stored in language_lists with
            // form_slug 1 and the group id as ref_id.
            var group = f.Json(HttpMethod.Post, "/v1/menus/group", new { Name = gName, Status = 1, Language = new[] { new { FormSlug = 1, Language = 1, Name = gName + "-fr" } } });
            uint g = (uint)group["Id"];
            Assert.Equal(gName, (string)Scalar("SELECT name FROM menu_groups WHERE id=@p0", g));
            Assert.Equal(gName + "-fr", (string)Scalar("SELECT name FROM language_lists WHERE form_slug=1 AND ref_id=@p0", g));

            string cName = Unique("C");
            // Categories take the same lists wrapper as on create, and their translation is stored
            // with form_slug 2.
            uint c = (uint)f.Json(HttpMethod.Post, "/v1/menus/category", new { lists = new[] { new { GroupId = g, Name = cName, Status = 1, Language = new[] { new { FormSlug = 2, Language = 1, Name = cName + "-fr" } } } } })[0]["Id"];
            Assert.Equal(g, Convert.ToUInt32(Scalar("SELECT group_id FROM menu_categories WHERE id=@p0", c)));
            Assert.Equal(cName + "-fr", (string)Scalar("SELECT name FROM language_lists WHERE form_slug=2 AND ref_id=@p0", c));

            f.Json(HttpMethod.Put, "/v1/menus/category/" + c, new { lists = new[] { new { Id = c, GroupId = g, Name = cName + "x", Status = 1 } } });
            Assert.Equal(cName + "x", (string)Scalar("SELECT name FROM menu_categories WHERE id=@p0", c));
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/menus/categories"), x => (string)x["Name"] == cName + "x");

            // The category is deleted before its group; the final count checks that the
            // translation rows of both went with them.
            f.Json(HttpMethod.Delete, "/v1/menus/category/" + c);
            f.Json(HttpMethod.Delete, "/v1/menus/group/" + g);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_categories WHERE id=@p0", c));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_groups WHERE id=@p0", g));
            Assert.Equal(0, Count("SELECT COUNT(*) FROM language_lists WHERE (form_slug=1 AND ref_id=@p0) OR (form_slug=2 AND ref_id=@p1)", g, c));
        }

        [Fact] // J5
        public void ManageSectionItemsAndAddons()
        {
            uint item = Item(Unique("I"), 3m);
            // Section items are created with PUT and returned as an array; the first element
            // carries the new id.
            var put = f.Json(HttpMethod.Put, "/v1/menus/sectionitem", new { Itemlists = new[] { new { SectionId = 9001, ItemId = item, Price = 1.5m, PriceActive = 1, Status = 1 } } });
            uint s = (uint)put[0]["Id"];
            Assert.Equal(1.5m, Convert.ToDecimal(Scalar("SELECT price FROM menu_section_items WHERE id=@p0", s)));
            Assert.Equal(1.5m, (decimal)f.Json(HttpMethod.Get, "/v1/menus/sectionitem/" + s)["Price"]);
            // PATCH takes the same Itemlists wrapper with the row's Id and changes the price from
            // 1.5 to 2.25.
            f.Json(HttpMethod.Patch, "/v1/menus/sectionitem/" + s, new { Itemlists = new[] { new { Id = s, SectionId = 9001, ItemId = item, Price = 2.25m, PriceActive = 1, Status = 1 } } });
            Assert.Equal(2.25m, Convert.ToDecimal(Scalar("SELECT price FROM menu_section_items WHERE id=@p0", s)));
            f.Json(HttpMethod.Delete, "/v1/menus/sectionitem/" + s);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_section_items WHERE id=@p0", s));

            string name = Unique("A");
            // The addon's name is sent only as a Language entry with form_slug 7, so it is read
            // back from language_lists.
            uint a = (uint)f.Json(HttpMethod.Post, "/v1/menus/addons", new { Sort = 1, Status = 1, Language = new[] { new { FormSlug = 7, Language = 1, Name = name } } })["Id"];
            Assert.Equal(name, (string)Scalar("SELECT name FROM language_lists WHERE form_slug=7 AND ref_id=@p0", a));
            // The PUT body carries no Language list, yet the GET below must still return the name
            // saved on create.
            f.Json(HttpMethod.Put, "/v1/menus/addons/" + a, new { Id = a, Sort = 5, Status = 1 });
            Assert.Equal(5, Convert.ToInt32(Scalar("SELECT sort FROM menu_addons WHERE id=@p0", a)));
            Assert.Equal(name, (string)f.Json(HttpMethod.Get, "/v1/menus/addons/" + a)["Language"].Single()["Name"]);
            f.Json(HttpMethod.Delete, "/v1/menus/addons/" + a);
            // Both counts are added, so the check passes only when the addon row and its
            // translation are both gone.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_addons WHERE id=@p0", a) + Count("SELECT COUNT(*) FROM language_lists WHERE form_slug=7 AND ref_id=@p0", a));
        }

        [Fact] // J6
        public void ManageCourses()
        {
            // The POST replaces the whole list: send the courses already there along with the new one.
            var kept = new List<object>();
            using (var c = new MySqlConnection(Connection))
            {
                c.Open();
                using var r = new MySqlCommand("SELECT id, category_id, sort FROM menu_course", c).ExecuteReader();
                while (r.Read()) kept.Add(new { Id = r.GetUInt32(0), CategoryId = r.GetUInt32(1), Sort = r.IsDBNull(2) ? (int?)null : r.GetInt32(2) });
            }
            var list = f.Json(HttpMethod.Post, "/v1/menus/course", kept.Append(new { CategoryId = 9002u, Sort = 3 }).ToArray());
            // Single assumes category 9002 has no course before the test; a second match would
            // fail here.
            uint id = (uint)list.Single(x => (uint)x["CategoryId"] == 9002)["Id"];
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT sort FROM menu_course WHERE id=@p0 AND category_id=9002", id)));
            Assert.Equal(9002u, (uint)f.Json(HttpMethod.Get, "/v1/menus/course/" + id)["CategoryId"]);
            // One row more than before shows that the resent list kept every existing course.
            Assert.Equal(kept.Count + 1, Count("SELECT COUNT(*) FROM menu_course"));

            f.Json(HttpMethod.Delete, "/v1/menus/course/" + id);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_course WHERE id=@p0", id));
        }

        [Fact] // J7
        public void BulkEditAnyRecord()
        {
            string name = Unique("I");
            uint id = Item(name, 4m);
            // Two entries on different models go in one batch: an UPDATE that needs the item's Id,
            // and an ADD of a menu type.
            Batch(new { model = "ralnoTia.Entity.Menus.MenuItems", data = new { Id = id, Name = name, Price = 6.5m, Status = 1 }, command = "UPDATE" },
                  Add("Setting.SettingMenuType", new { Title = name }));
            Assert.Equal(6.5m, Convert.ToDecimal(Scalar("SELECT price FROM menu_items WHERE id=@p0", id)));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM setting_menu_type WHERE title=@p0", name));
            // DELETE needs only the Id in its data.
            Batch(new { model = "ralnoTia.Entity.Menus.MenuItems", data = new { Id = id }, command = "DELETE" });
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_items WHERE id=@p0", id));

            // One bad entry rolls back the whole batch.
            string lost = Unique("I");
            // The first entry is a valid ADD; the second has empty data and a MERGE command, which
            // makes the request fail.
            var bad = new JArray(JToken.FromObject(Add("Menus.MenuItems", new { Name = lost, Price = 1m })),
                                 JToken.FromObject(new { model = "ralnoTia.Entity.Menus.MenuItems", data = new { }, command = "MERGE" }));
            Assert.Equal(HttpStatusCode.BadRequest, f.Raw(HttpMethod.Patch, "/v1/batch/bbuffet", bad).Item1);
            // The valid first entry left no row, so the batch is applied all or nothing.
            Assert.Equal(0, Count("SELECT COUNT(*) FROM menu_items WHERE name=@p0", lost));
        }

        [Fact] // J8
        public void FindItemsByNameOrBarcode()
        {
            string name = Unique("I"), code = Unique("B");
            uint id = Item(name, 2m, code);
            Assert.Equal(id, (uint)f.Json(HttpMethod.Get, $"/v1/menus/query/itemquery/name/{name}/1/10").Single()["Id"]);
            Assert.Equal(id, (uint)f.Json(HttpMethod.Get, $"/v1/menus/query/itemquery/barcode/{code}/1/10").Single()["Id"]);
            Assert.Equal(id, (uint)f.Json(HttpMethod.Post, "/v1/common/barcodesearch/" + code).Single()["Id"]);
            // A barcode that matches nothing returns JSON null rather than an empty array.
            Assert.Equal(JTokenType.Null, f.Json(HttpMethod.Post, "/v1/common/barcodesearch/" + Unique("none")).Type);
        }

        [Fact] // J9
        public void SetTakeOutPricesByRate()
        {
            // The rate is applied to every row: keep the extra prices to put them back.
            var saved = new List<(string table, uint id, object extra)>();
            using (var c = new MySqlConnection(Connection))
            {
                c.Open();
                foreach (string t in new[] { "menu_items", "menu_item_variants" })
                {
                    using var r = new MySqlCommand($"SELECT id, extra_price FROM {t}", c).ExecuteReader();
                    while (r.Read()) saved.Add((t, r.GetUInt32(0), r.GetValue(1)));
                }
            }
            uint item = Item(Unique("I"), 8m);
            Batch(Add("Menus.MenuItemVariants", new { ItemId = item, Name = "Large", Price = 12m }));
            try
            {
                // A rate of 125 gives 125% of the base price: 8 becomes 10 for the item and 12
                // becomes 15 for its variant; the route returns 1.
                Assert.Equal(1, (int)f.Json(HttpMethod.Get, "/v1/menus/query/itemcdpprice/125"));
                Assert.Equal(10m, Convert.ToDecimal(Scalar("SELECT extra_price FROM menu_items WHERE id=@p0", item)));
                Assert.Equal(15m, Convert.ToDecimal(Scalar("SELECT extra_price FROM menu_item_variants WHERE item_id=@p0", item)));
                // The rate must also reach the in-memory menu cache, not only the tables.
                Assert.Equal((10m, 15m), (MenuListCache.MenuItems.Single(i => i.Id == item).ExtraPrice, MenuListCache.MenuItemVariants.Single(v => v.ItemId == item).ExtraPrice));
            }
            finally
            {
                // Restores every saved row; the item and variant added by this test were not
                // saved, so they keep their new prices.
                foreach (var (t, id, extra) in saved) Exec($"UPDATE {t} SET extra_price=@p0 WHERE id=@p1", extra, id);
            }
        }

        [Fact] // J10
        public void ManageMenuTypes()
        {
            string title = Unique("T");
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/setting/menutype", new { Title = title })["Id"];
            Assert.Equal(title, (string)Scalar("SELECT title FROM setting_menu_type WHERE id=@p0", id));
            // The PUT body repeats the Id from the path and changes only the title.
            f.Json(HttpMethod.Put, "/v1/setting/menutype/" + id, new { Id = id, Title = title + "x" });
            Assert.Equal(title + "x", (string)f.Json(HttpMethod.Get, "/v1/setting/menutype/" + id)["Title"]);
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/setting/menutype"), x => (uint)x["Id"] == id);
            f.Json(HttpMethod.Delete, "/v1/setting/menutype/" + id);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM setting_menu_type WHERE id=@p0", id));
        }

        [Fact] // J11
        public void ManageLanguagesAndUiStrings()
        {
            string title = Unique("L");
            uint id = (uint)f.Json(HttpMethod.Post, "/v1/common/language", new { Title = title, Sort = 9, Default = 0, Status = 1 })["Id"];
            Assert.Equal(title, (string)Scalar("SELECT title FROM languages WHERE id=@p0", id));
            Assert.Equal(title, (string)f.Json(HttpMethod.Get, "/v1/common/language/" + id)["Title"]);
            // Languages are updated with PATCH, and the body carries the whole record again with a
            // new title.
            f.Json(HttpMethod.Patch, "/v1/common/language/" + id, new { Id = id, Title = title + "x", Sort = 9, Status = 1 });
            Assert.Equal(title + "x", (string)Scalar("SELECT title FROM languages WHERE id=@p0", id));
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/common/language"), x => (string)x["Title"] == title + "x");
            // The cache route nests each language under SystemLanguageModel, inside a Languages
            // object.
            Assert.Contains(f.Json(HttpMethod.Get, "/v1/cache/cachelanguages")["SystemLanguageModel"], x => (uint)x["Languages"]["Id"] == id);
            f.Json(HttpMethod.Delete, "/v1/common/language/" + id);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM languages WHERE id=@p0", id));
            Assert.DoesNotContain(f.Json(HttpMethod.Get, "/v1/common/language"), x => (uint)x["Id"] == id);
        }

        [Fact] // J12
        public void PublishTheMenuToChowly()
        {
            var (g, c, i, name) = Tree();
            // f.Outside records requests the server sends out; counting first limits the search to
            // requests made by this publish.
            int before = f.Outside.Requests.Count;
            f.Json(HttpMethod.Post, "/v1/chowly/menu", new { });
            // Single fails unless exactly one menu request went out after the count.
            var put = f.Outside.Requests.Skip(before).Single(r => r.Path == "/chowly/menu");
            Assert.Equal("PUT", put.Method);
            // The outgoing request must carry the configured chowly_api_key in its api-key header.
            Assert.Equal(ConfigurationManager.AppSettings["chowly_api_key"], put.Headers["api-key"]);
            // Groups become sections with ids "G-" plus the group id, categories become
            // subsections with "C-" ids, and items carry "I-" plus the item id as their plu.
            var section = JObject.Parse(put.Body)["sections"].Single(s => (string)s["id"] == $"G-{g}");
            var item = section["subsections"].Single(s => (string)s["id"] == $"C-{c}")["items"].Single();
            // The price of 10 is the one Tree gives its item.
            Assert.Equal((name, $"I-{i}", 10m), ((string)item["title"], (string)item["plu"], (decimal)item["price"]));
        }
    }
}
