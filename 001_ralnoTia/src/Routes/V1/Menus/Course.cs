/*
 * Registers GET, POST and DELETE handlers for courses. Both GET handlers serve from
 * MenuListCache.MenuCourse. POST treats the posted array as the complete course list: it inserts
 * or updates each entry, then deletes every stored course whose Id is absent from the result.
 * DELETE removes one course by its path id. Both writing handlers then call InitMenus, InitSetting
 * and InitCommon, and any exception becomes a 400 carrying its Message.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using static ralnoTia.Common.InitCacheList;
using ralnoTia.Common;
using static SimpleHTTP.Common.HttpMethods;
using ralnoTia.Entity.Menus;
using ralnoTia.GlobalCache;
using Newtonsoft.Json;

namespace ralnoTia.Routes.V1.Menus
{
    public class Course : BaseRoute
    {
        string route;
        public Course()
        {
            route = GetRoutePath(this);

            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // Every cached course is returned, with no status filter, in a new list built
                    // by ToList.
                    List<MenuCourse> courses = MenuListCache.MenuCourse.ToList();

                    string json = SerializeData(courses);
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.GET.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {

                    // When no course matches, Find gives null, which is serialized and sent with
                    // 200. The id is parsed per element, so with an empty cache it is never
                    // parsed.
                    MenuCourse courses =  MenuListCache.MenuCourse.Find(ul => ul.Id == ulong.Parse(data["id"]));
                    string json = SerializeData(courses);
                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);
                    GZipResponse(json, myRequest, myResponse);

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, Method.GET.ToString());

            Route.Add($"{route}", (myRequest, myResponse, data) =>
            {
                try
                {

                    using (Stream request = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(request, myRequest.ContentEncoding))
                        {
                            string Json = streamReader.ReadToEnd();
                            List<MenuCourse> items = JsonConvert.DeserializeObject<List<MenuCourse>>(Json);
                            List<MenuCourse> myList = new List<MenuCourse>();
                          
                            // All stored ids are read before any write, so courses created by this
                            // request are absent from oldIds and can't be deleted below.
                            List<uint> oldIds = MySqlORM.DB.Select<MenuCourse>().ToList(e => e.Id);
                            List<uint> ids = new List<uint>();


                            foreach (MenuCourse m in items)
                            {
                                var courses = MySqlORM.DB.GetGuidRepository<MenuCourse>().InsertOrUpdate(m);
                                // Each returned course's Id is kept, including ids newly assigned
                                // to inserted rows.
                                ids.Add(courses.Id);
                                myList.Add(courses);
                            }

                            // Except keeps the stored ids that the body did not keep. For example,
                            // stored 1, 2 and 3 with a body holding courses 1 and 3 plus a new one
                            // saved as 4 gives ids 1, 3 and 4, so 2 is deleted; an empty array
                            // deletes all three.
                            List<uint> myids = oldIds.Except(ids).ToList();
                            MySqlORM.DB.Delete<MenuCourse>(myids).ExecuteAffrows();
                            InitMenus();
                            InitSetting();
                            InitCommon();

                            string json = SerializeData(myList);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }

                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.POST.ToString());

            Route.Add($"{route}/{{id}}", (myRequest, myResponse, data) =>
            {
                try
                {

                    using (Stream request = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(request, myRequest.ContentEncoding))
                        {
                           
                            MenuCourse items = new MenuCourse();
                            items.Id = uint.Parse(data["id"]);
                            // A MenuCourse with only Id set is the Where condition, and the
                            // affected-row count becomes the reply, 0 when nothing matched.
                            var deleted = MySqlORM.DB.Delete<MenuCourse>().Where(items).ExecuteAffrows();
                            
                            InitMenus();
                            InitSetting();
                            InitCommon();
                            string json = SerializeData(deleted);
                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);
                            GZipResponse(json, myRequest, myResponse);
                        }

                    }

                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            },Method.DELETE.ToString());
        }
    
    }
}
