using System;
using System.Buffers.Text;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ralnoTia.Common
{
    /// <summary>
    /// Reads the JWT a front end sends as "Authorization: Bearer &lt;jwt&gt;". The token is issued
    /// elsewhere, so its signature is not checked here; callers check the id against
    /// PersonalAccessToken / AdminAccessToken.
    /// </summary>
    public static class JWT_Token
    {
        /// <summary>The subject ("sub"): the id of the user or admin.</summary>
        public static string GetToken(string authorization)
        {
            return (string)Payload(authorization)["sub"];
        }

        /// <summary>The "tag" claim: "user" or "admin".</summary>
        public static string GetTag(string authorization)
        {
            return (string)Payload(authorization)["tag"];
        }

        private static JObject Payload(string authorization)
        {
            string jwt = authorization.Trim();
            if (jwt.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) jwt = jwt.Substring(7).Trim();
            return JObject.Parse(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(jwt.Split('.')[1])));
        }
    }
}
