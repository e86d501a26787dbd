// Stand-in for SimpleHTTP.Common.HttpMethods: a static class with the nested enum Method, so that
// `using static SimpleHTTP.Common.HttpMethods;` and `HttpMethods.Method.GET` both bind. Both spellings
// of each verb exist because the routes use both; the router matches the method ignoring case.
namespace SimpleHTTP.Common
{
    public static class HttpMethods
    {
        public enum Method { GET, POST, PUT, DELETE, PATCH, OPTIONS, Get, Post, Put, Delete, Patch }
    }
}

// `using SimpleHTTP.Responses;` appears in route files that use nothing from it; this keeps the namespace.
namespace SimpleHTTP.Responses
{
    internal static class Unused { }
}
