/*
 * Handles a POST that saves uploaded files under the configured folder, in an uploads subfolder
 * named by today's date as yyyyMMdd. Each file gets a name built from the current Unix time, a
 * random number and its original extension. The response holds the saved path relative to the
 * configured folder. When several files are sent, only the last file's path is returned.
 */
using SimpleHttp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Web;
using ralnoTia.Common;
using ralnoTia.Entity.Common;
using ralnoTia.Models;

namespace ralnoTia.Routes.V1.Common
{
    public class UploadFiles : BaseRoute
    {
        private string route;
        /// <summary>
        /// Set on each request rather than once, and shared by all requests handled by this
        /// instance.
        /// </summary>
        private string fileFolder;

        public UploadFiles()
        {
            route = GetRoutePath(this);

            Route.Add(route, (myRequest, myResponse, data) =>
            {
                try
                {
                    var fullPath = String.Empty;
                    Dictionary<string, HttpFile> files = myRequest.ParseBody(data);
                    // A request with no file parts returns 400 with this message.
                    if (files.Count == 0) throw new InvalidOperationException("Please Upload File!");

                    string dte = DateTime.Now.ToString("yyyyMMdd");
                    var basePath = System.AppDomain.CurrentDomain.BaseDirectory;
                    fileFolder = basePath + ConfigurationManager.AppSettings["fileFolder"] + "/uploads/" + dte + "/";

                    foreach (HttpFile file in files.Values)
                    {
                        Random random = new Random();
                        // The time value and random integer are concatenated as digits, then the
                        // original extension, e.g. ".png", is appended.
                        fullPath = fileFolder + HelperFunctions.UnixTimeNow().ToString() + random.Next().ToString() + Path.GetExtension(file.FileName);
                        file.Save(fullPath);
                    }

                    var rtn = new UploadFileModel()
                    {
                        FilePath = fullPath.Replace(basePath + ConfigurationManager.AppSettings["fileFolder"] + "/", "")
                    };

                    var jsonResultString = SerializeData(rtn);

                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.OK);
                    GZipResponse(jsonResultString, myRequest, myResponse);
                }
                catch (Exception e)
                {
                    myResponse
                                .WithContentType("application/json")
                                .WithCORS()
                                .WithCode(HttpStatusCode.BadRequest);
                    GZipResponse(e.Message, myRequest, myResponse);
                }
            }, SimpleHTTP.Common.HttpMethods.Method.POST.ToString());
        }
    }
}
