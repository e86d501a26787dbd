/*
 * Generates a QR code image for every active table and returns those tables as JSON on GET. It
 * loads zones with Status 1, then the tables with Status 1 in each of them, so a table in an
 * inactive zone is skipped. Each code encodes a menu URL built from the cached store id and the
 * table id. Each image is written as a JPEG into a QRCODE folder under the application directory.
 * Any exception, including a failed file write, ends the request with 400 and its message, and
 * images saved before it stay on disk.
 */
using System;
using System.Collections.Generic;
using System.Net;
using uServe.Utils;
using ralnoTia.Common;
using ralnoTia.GlobalCache;
using ralnoTia.Models;
using ralnoTia.ThirdPartyPayments;
using FreeSql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleHttp;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using FreeScheduler;
using System.Security.Policy;
using QRCoder;
using ralnoTia.Entity.Tables;
using ralnoTia.Entity.User;
using ralnoTia.Entity.Order;
using System.Drawing;

namespace ralnoTia.Routes.V1.Table
{
    public class TableQRCode : BaseRoute
    {
        private string route;

        public TableQRCode()
        {
            route = GetRoutePath(this);

            SimpleHttp.Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    using (var bodyStream = myRequest.InputStream)
                    {
                        using (StreamReader input = new StreamReader(bodyStream, myRequest.ContentEncoding))
                        {
                            List<Zones> zones = MySqlORM.DB.Select<Zones>().Where(t => t.Status == 1).ToList();

                            List<ZoneTables> zoneTableLists = new List<ZoneTables>();
                            foreach (Zones zone in zones)
                            {
                                // One query per active zone, with the results gathered in zone
                                // order.
                                List<ZoneTables> zoneTables = MySqlORM.DB.Select<ZoneTables>().Where(t => t.ZoneId == zone.Id).Where(t => t.Status == 1).ToList();
                                zoneTableLists.AddRange(zoneTables);
                            }

                            foreach (ZoneTables table in zoneTableLists)
                            {
                                // The folder is checked on every iteration, so it is created again
                                // if it disappears partway through.
                                string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QRCODE");
                                if (!Directory.Exists(folderPath))
                                {
                                    Directory.CreateDirectory(folderPath);
                                }


                                string storeId = daldeTroOrderSettingCache.StoreId;
                                // Example: store id S and table 7 give a URL ending in
                                // /restaurant/S?table=7.
                                String url = string.Format("http://www.restaurant-menu.example/restaurant/{0}?table={1}", storeId, table.Id);
                                var generator = new PayloadGenerator.Url(url);
                                String payload = generator.ToString();
                                QRCodeGenerator qrGenerator = new QRCodeGenerator();
                                // Error correction level Q is used, and GetGraphic(20) below draws
                                // each module as 20 pixels.
                                QRCodeData qrCodeData = qrGenerator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.Q);

                                QRCode qrcode = new QRCode(qrCodeData);
                                Bitmap qrCodeImage = qrcode.GetGraphic(20);
                                // Splits on characters not allowed in file names and rejoins the
                                // pieces with underscores. Table 7 named "A/1" becomes file
                                // 7A_1.jpg, and a null name gives 7.jpg. Only the id and the
                                // cleaned name form the file name, so a later run writes to the
                                // same path for the same table.
                                string safeName = string.Join("_", (table.Name ?? string.Empty).Split(Path.GetInvalidFileNameChars()));
                                string path = Path.Combine(folderPath, table.Id.ToString() + safeName + ".jpg");
                                qrCodeImage.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            var resultData = SerializeData(zoneTableLists);
                            myResponse.WithContentType("application/json")
                .WithCORS()
                .WithCode(HttpStatusCode.OK);
                            GZipResponse(resultData, myRequest, myResponse);

                        }
                    }
                }
                catch (Exception ex)
                {
                    myResponse.WithContentType("application/json");
                    myResponse.WithCORS()
                                  .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(ex.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.GET.ToString());

        }
    }
}
