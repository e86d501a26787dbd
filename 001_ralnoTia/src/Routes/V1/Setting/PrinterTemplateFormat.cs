/*
 * Exposes SettingPrinterFormats rows over HTTP. GET lists every row, GET with an id lists the rows
 * whose ParentId matches it, POST replaces a template's whole format list, PUT upserts one row and
 * DELETE removes one by id. Each handler reads the path or body, queries through the shared DB
 * object, serializes the result and passes it to GZipResponse once headers and status are set. Any
 * exception becomes a 400 reply carrying the exception message.
 */
using SimpleHTTP.Common;
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Linq;
using ralnoTia.Common;
using System.Net;
using Newtonsoft.Json;
using System.IO;
using ralnoTia.Entity.Setting;
using static ralnoTia.Common.MySqlORM;

namespace ralnoTia.Routes.V1.Setting
{
    public class PrinterTemplateFormat : BaseRoute
    {
        private string route;

        public PrinterTemplateFormat() : base()
        {
            // The base path from GetRoutePath must be set before any Route.Add call, since every
            // pattern below is built from it.
            route = GetRoutePath(this);

            // The last argument to Route.Add is the HTTP method name, which is how one "/{id}"
            // pattern serves GET, PUT and DELETE as separate handlers.
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var list = DB.Select<SettingPrinterFormats>().ToList();
                    string results = SerializeData(list);

                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                    GZipResponse(results, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    // Parse, JSON and database failures all end here, replying 400 with the raw
                    // exception message as the body.
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // 详细
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    // This filters on ParentId rather than Id, so it returns every format row of
                    // one template as a list. A non-numeric id such as "abc" makes ulong.Parse
                    // throw FormatException, which the catch turns into a 400.
                    var list = DB.Select<SettingPrinterFormats>().Where(ul => ul.ParentId == ulong.Parse((data["id"]))).ToList();
                    string results = SerializeData(list);

                    myResponse.WithCORS().WithCode(HttpStatusCode.OK);

                    GZipResponse(results, myRequest, myResponse);
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, HttpMethods.Method.GET.ToString());

            // 添加
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream sm = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(sm, myRequest.ContentEncoding))
                        {
                            string json = sr.ReadToEnd();
                            // The body is a whole template whose FormatList holds the wanted child
                            // rows. Only those rows are written; the template record itself is not
                            // saved here.
                            var dic = JsonConvert.DeserializeObject<SettingPrinterTemplates>(json);

                            // 获取原来的ID数据
                            var oldJson = dic.FormatList;
                            // The ids currently stored for this template are captured before any
                            // write, so the later comparison sees the old state.
                            List<uint> idList = DB.Select<SettingPrinterFormats>().Where(ul => ul.ParentId == dic.Id).ToList(e => e.Id);

                            List<uint> editIdList = new List<uint>();
                            List<SettingPrinterFormats> tmpList = new List<SettingPrinterFormats>();
                            // Each submitted item is upserted separately and its resulting Id is
                            // recorded. A null FormatList makes this foreach throw, giving a 400.
                            // If one upsert fails midway, the earlier ones stay and the delete
                            // step never runs.
                            foreach (var item in oldJson)
                            {
                                var result = DB.GetGuidRepository<SettingPrinterFormats>().InsertOrUpdate(item);
                                tmpList.Add(result);
                                editIdList.Add(result.Id);
                            }

                            // idList 中存在，但editIdList中不存在 的 ID 删除
                            List<uint> deleteId = idList.Except(editIdList).ToList();
                            // Rows stored before but missing from the submission are deleted. With
                            // stored ids {3, 4, 5} and upserted ids {3, 5, 9}, Except yields {4}.
                            // An empty FormatList therefore removes every existing row of the
                            // template.
                            DB.Delete<SettingPrinterFormats>(deleteId).ExecuteAffrows();

                            string results = SerializeData(tmpList);
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                            GZipResponse(results, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.POST.ToString());

            // 编辑
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream sm = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(sm, myRequest.ContentEncoding))
                        {
                            string json = sr.ReadToEnd();
                            var dic = JsonConvert.DeserializeObject<SettingPrinterFormats>(json);

                            // Only the body decides which row is written; data["id"] from the path
                            // is not read.
                            var result = DB.GetGuidRepository<SettingPrinterFormats>().InsertOrUpdate(dic);

                            string results = SerializeData(result);

                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                            GZipResponse(results, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.PUT.ToString());

            // 删除
            Route.Add(route + "/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream sm = myRequest.InputStream)
                    {
                        using (StreamReader sr = new StreamReader(sm, myRequest.ContentEncoding))
                        {
                            // Only Id is set on this condition entity. uint.Parse throws for text
                            // or for values above 4294967295 (for example "4294967296" raises
                            // OverflowException), and the request then gets a 400.
                            SettingPrinterFormats where = new SettingPrinterFormats();
                            where.Id = uint.Parse(data["id"]);

                            int deleteRes = DB.Delete<SettingPrinterFormats>().Where(where).ExecuteAffrows();

                            // The reply is the affected-row count, so 0 means no row had that id.
                            string results = SerializeData(deleteRes);

                            // InitSetting runs only after the write call has returned, even when 0
                            // rows were deleted. If it throws, the change already applied in the
                            // database still ends in a 400.
                            InitCacheList.InitSetting();

                            myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.OK);

                            GZipResponse(results, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json").WithCORS().WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }

            }, HttpMethods.Method.DELETE.ToString());
        }
    }
}
