using System;

namespace ralnoTia.Enum
{
    /// <summary>
    /// This are the allowed API methods, the String contains the API remote Request types
    /// GET, PUT, POST, DELETE, OPTIONS
    /// </summary>
    public static class ApiMethods
    {
        /// <summary>
        /// HTTP verbs for remote API requests; POST is 0.
        /// </summary>
        public enum Method
        {
            POST,GET,DELETE,PUT,OPTIONS
        }

    }
}
