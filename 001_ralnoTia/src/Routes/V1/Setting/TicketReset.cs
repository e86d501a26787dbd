/*
 * Serves one ticket-settings record through three HTTP handlers that share a single route path.
 * GET returns the row with the highest Id. PUT takes a JSON record, moves its reset time one day
 * forward and writes it back, keeping the stored CurrentNumber. DELETE on path/{id} removes rows
 * by id and returns how many went. Each handler sends a gzipped response through GZipResponse, any
 * exception becomes a 400 holding the exception message, and both writing handlers refresh the
 * settings cache afterwards.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using SimpleHTTP.Common;
using SimpleHttp;
using ralnoTia.Common;
using ralnoTia.Entity.Setting;
using static SimpleHTTP.Common.HttpMethods;

namespace ralnoTia.Routes.V1.Setting
{
    public class TicketReset : BaseRoute
    {
        string route;
        public TicketReset()
        {
            // The path comes from this instance, so GET and PUT sit on the base path and DELETE on
            // the same path plus an /{id} segment.
            route = GetRoutePath(this);
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    // Descending order by Id makes ToOne return the newest row when the table
                    // holds several.
                    var tr = MySqlORM.DB.Select<SettingTickets>().OrderByDescending(t => t.Id).ToOne();
                    var jsonStr = SerializeData(tr);
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonStr, myRequest, myResponse);
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            }, Method.GET.ToString());
            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            var content = streamReader.ReadToEnd();
                            SettingTickets tr = JsonConvert.DeserializeObject<SettingTickets>(content);
                            // The day is added to the value the client sent, before saving, so a
                            // reset time of 04:00 is stored as 04:00 on the following day.
                            tr.ResetTime = tr.ResetTime.AddDays(1);
                            // CurrentNumber is kept out of the SET list, so the stored value
                            // survives whatever the body carries for it, while every other column
                            // is taken from the body.
                            MySqlORM.DB.Update<SettingTickets>().SetSource(tr).IgnoreColumns(t => new { t.CurrentNumber }).ExecuteAffrows();
                            var trData = MySqlORM.DB.Select<SettingTickets>().ToOne();
                            var jsonStr = SerializeData(trData);
                            // The cache is rebuilt only after the update and re-read succeed; if
                            // either throws, the catch answers 400 and the cache is left
                            // untouched.
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(jsonStr, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            },Method.PUT.ToString());
            Route.Add(route + @"/{id}", (myRequest, myResponse, data) =>
            {
                try
                {
                    using (Stream stream = myRequest.InputStream)
                    {
                        using (StreamReader streamReader = new StreamReader(stream, myRequest.ContentEncoding))
                        {
                            SettingTickets tr = new SettingTickets();
                            // An id that is not a number, is negative or exceeds uint range makes
                            // Parse throw, and the catch turns that into a 400 with the parse
                            // message.
                            tr.Id = uint.Parse(data["id"]);
                            // The entity carries only Id and serves as the delete condition;
                            // ExecuteAffrows returns the number of rows removed, so 0 means
                            // nothing matched.
                            int tagInfo = MySqlORM.DB.Delete<SettingTickets>().Where(tr).ExecuteAffrows();
                            var tagInfoData = SerializeData(tagInfo);
                            InitCacheList.InitSetting();
                            myResponse.WithContentType("application/json");
                            myResponse.WithCORS();
                            myResponse.WithCode(HttpStatusCode.OK);
                            GZipResponse(tagInfoData, myRequest, myResponse);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS();
                    myResponse.WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex2.Message, myRequest, myResponse);
                }
            },Method.DELETE.ToString());
        }
    }
}
