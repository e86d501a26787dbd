/*
 * Applies a JSON array of write commands to entity tables and then reloads the in-memory caches,
 * all behind one PATCH route. Each array element carries "model", "command" and "data":
 * ResolveEntityType turns the model name into an entity type, the command is parsed into Command,
 * and the data is deserialized into that type and then upserted or used as a delete condition. The
 * caches are rebuilt only after the whole batch has run, and any exception answers 400 with its
 * message.
 */
using Newtonsoft.Json.Linq;
using SimpleHTTP.Common;
using SimpleHttp;
using ralnoTia.Common;
using System;
using System.Linq;
using System.Net;
using System.Web;
using ralnoTia.Entity.Menus;
using ralnoTia.Entity.Setting;
using ralnoTia.GlobalCache;
using ralnoTia.Models.JsonObject.Chowly.Menu;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1.Batch
{
    public class BBuffet : BaseRoute
    {
        private string route;
        public BBuffet()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
               {
                   try
                   {
                       using (var body = myRequest.InputStream) // here we have data
                       {
                           using (System.IO.StreamReader reader = new System.IO.StreamReader(body, myRequest.ContentEncoding))
                           {
                               string stringJSON = reader.ReadToEnd();
                               // JArray.Parse throws unless the body's top level is a JSON array,
                               // so a single object is rejected with 400 before any write.
                               JArray jLists = JArray.Parse(stringJSON);
                               // All entries are written inside this one Transaction call; an
                               // exception from any entry ends the loop, goes to the catch below
                               // and skips the cache reload.
                               MySqlORM.DB.Transaction(() =>
                               {
                                   foreach (var jList in jLists)
                                   {
                                       // When an element has no "model" key, the indexer returns
                                       // null and ToString throws, which stops the batch; "data"
                                       // and "command" behave the same way.
                                       string ob = jList["model"].ToString();
                                       // The model name is checked before any object is built, so
                                       // only concrete non-generic classes in ralnoTia.Entity
                                       // namespaces can be written.
                                       Type itemType = ResolveEntityType(ob);
                                       var iJson = jList["data"].ToString();
                                       string Com = jList["command"].ToString();
                                       // Enum.Parse is case-sensitive here and throws for a name
                                       // that is not a Command member; a numeric string such as
                                       // "7" parses even with no member of that value, and then
                                       // reaches the default branch.
                                       Command command = (Command)System.Enum.Parse(typeof(Command), Com.ToString());

                                       switch (command)
                                       {
                                           // ADD and UPDATE run the same code, so either command
                                           // can create a new row or overwrite an existing one
                                           // through InsertOrUpdate.
                                           case Command.ADD:
                                               {
                                                   var obj = JsonConvert.DeserializeObject(iJson, itemType);
                                                   var l = MySqlORM.DB.GetGuidRepository(itemType);
                                                   l.InsertOrUpdate(obj);
                                               }
                                               break;
                                           case Command.UPDATE:
                                               {
                                                   var obj = JsonConvert.DeserializeObject(iJson, itemType);
                                                   var l = MySqlORM.DB.GetGuidRepository(itemType);
                                                   l.InsertOrUpdate(obj);
                                               }
                                               break;
                                           case Command.DELETE:
                                               {

                                                   var obj = JsonConvert.DeserializeObject(iJson, itemType);
                                                   var p = MySqlORM.DB.GetGuidRepository(itemType);
                                                   // The deserialized object is the delete condition,
                                                   // and the affected-row count is not checked, so an
                                                   // entry that matches no row passes without error.
                                                   var k = MySqlORM.DB.Delete(itemType).Where(obj).ExecuteAffrows();
                                               }
                                               break;
                                           default:
                                               throw new Exception("Unknown command");
                                       }

                                   }
                               });
                               // The caches are reloaded only after the transaction call has
                               // returned.
                               InitCacheList.InitMenus();
                               InitCacheList.InitSetting();
                               InitCacheList.InitCommon();
                               myResponse.WithContentType("application/json")
                          .WithCORS()
                          .WithCode(HttpStatusCode.OK).AsText("1", "text/html");
                           }
                       }
                   }
                   catch (Exception e)
                   {
                       myResponse
                          .WithContentType("application/json")
                          .WithCORS()
                          .WithCode(HttpStatusCode.BadRequest);

                       base.GZipResponse(e.Message, myRequest, myResponse);
                   }

               }, HttpMethods.Method.Patch.ToString());
        }

        /// <summary>
        /// Returns the entity type for a model name, or throws "Unknown model". Type.GetType finds
        /// a namespace-qualified name only in the executing assembly and the core library, so types
        /// elsewhere need an assembly-qualified name. The namespace test is an exact or
        /// dotted-prefix match: "ralnoTia.Entity.Menus" passes and "ralnoTia.EntityX" fails.
        /// </summary>
        private static Type ResolveEntityType(string name)
        {
            Type type = Type.GetType(name);
            if (type == null || !type.IsClass || type.IsAbstract || type.IsGenericType || type.Namespace == null
                || !(type.Namespace == "ralnoTia.Entity" || type.Namespace.StartsWith("ralnoTia.Entity.", StringComparison.Ordinal)))
                throw new Exception("Unknown model");
            return type;
        }
    }
}
