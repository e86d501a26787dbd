/*
 * Maps an HTTP request's URL to a file path under the executable's folder plus the fileFolder
 * setting, for a listener to serve. SendResponse handles URLs with a file extension, or the root.
 * It returns an empty string when the URL has no extension or when its path, raw or
 * percent-decoded, would leave that folder. SendPages handles extensionless routes by always
 * returning the folder's index.html.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;


namespace ralnoTia.Service
{
    public class FilesResponse
    {
        public static string SendResponse(HttpListenerRequest request)
        {
            var CONTENT_PATH = string.Empty;
            var RELATIVE_PATH = string.Empty;
            // The extension decides the branch. '/app.js' has '.js' and resolves to a file, while
            // '/orders' has none and yields an empty string unless the URL is exactly '/'.
            string extension = Path.GetExtension(request.RawUrl.ToLower());

            if (!string.IsNullOrEmpty(extension) || request.RawUrl == "/")
            {
                string PATH_BASE = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/";
                if (request.RawUrl.Contains("?"))
                {
                    // The query string is dropped so it does not become part of the file name.
                    RELATIVE_PATH = request.RawUrl.Split('?')[0];
                }
                else
                {
                    RELATIVE_PATH = request.RawUrl;
                }

                //set default page
                if (string.IsNullOrEmpty(extension))
                {
                    // Only the root URL reaches here, giving '//index.html'.
                    RELATIVE_PATH += "/index.html";
                }


                string FOLDER_BASE = PATH_BASE + ConfigurationManager.AppSettings["fileFolder"];
                // Both the raw and the percent-decoded path are checked, so '..' segments written
                // as %2e%2e also cannot climb above the folder. Either check failing returns an
                // empty string.
                if (!IsInsideFolder(FOLDER_BASE, FOLDER_BASE + RELATIVE_PATH)
                    || !IsInsideFolder(FOLDER_BASE, FOLDER_BASE + Uri.UnescapeDataString(RELATIVE_PATH)))
                {
                    return string.Empty;
                }

                try
                {
                    CONTENT_PATH = PATH_BASE + RELATIVE_PATH;

                    FileInfo fileInfo = new FileInfo(CONTENT_PATH);

                    // The returned path joins the base, the fileFolder setting and the URL path;
                    // with fileFolder set to 'web', '/app.js' gives base + 'web/app.js'.
                    CONTENT_PATH = PATH_BASE + ConfigurationManager.AppSettings["fileFolder"] + RELATIVE_PATH;

                    return CONTENT_PATH;
                }
                catch
                {
                    return CONTENT_PATH;
                }
            }
            else
                return CONTENT_PATH;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                // The root gets exactly one trailing separator, so a sibling such as 'web2' is not
                // taken as inside 'web'. The comparison ignores case.
                string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Paths that GetFullPath rejects count as outside.
                return false;
            }
        }

        public static string SendPages(HttpListenerRequest request)
        {
            var CONTENT_PATH = string.Empty;
            var RELATIVE_PATH = "/index.html";
            string extension = Path.GetExtension(request.RawUrl.ToLower());
            // Only extensionless URLs, treated as page routes, map to index.html; any URL with an
            // extension gets an empty string here.
            if (string.IsNullOrEmpty(extension))
            {
                string PATH_BASE = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/";

                try
                {
                    CONTENT_PATH = PATH_BASE + RELATIVE_PATH;

                    FileInfo fileInfo = new FileInfo(CONTENT_PATH);

                    CONTENT_PATH = PATH_BASE + ConfigurationManager.AppSettings["fileFolder"] + RELATIVE_PATH;

                    return CONTENT_PATH;
                }
                catch
                {
                    return CONTENT_PATH;
                }
            }
            else
                return CONTENT_PATH;
        }
    }
}
