using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ralnoTia.Common
{
    public static class HelperFunctions
    {
        /// <summary>
        /// A new TOut (the first type argument) with every public property of src (a TIn) that TOut
        /// has under the same name and an assignable type. The copy is shallow: lists and
        /// navigations are shared with the source, so callers replace them rather than change
        /// them. options is not read.
        /// </summary>
        public static TOut MapperCopy<TOut, TIn>(this TIn src, object options = null)
        {
            if (src == null) return default;
            TOut dst = Activator.CreateInstance<TOut>();
            PropertyInfo[] from = typeof(TIn).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo to in typeof(TOut).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (to.GetSetMethod() == null || to.GetIndexParameters().Length > 0) continue;
                PropertyInfo p = from.FirstOrDefault(f => f.Name == to.Name && f.GetGetMethod() != null
                    && f.GetIndexParameters().Length == 0 && to.PropertyType.IsAssignableFrom(f.PropertyType));
                if (p != null) to.SetValue(dst, p.GetValue(src));
            }
            return dst;
        }

        /// <summary>The number in a setting such as "3%"; with the suffix '%' it is the fraction (0.03).</summary>
        public static decimal GetNum(string text, char suffix)
        {
            decimal n = decimal.Parse(text.Trim().TrimEnd(suffix).Trim(), CultureInfo.InvariantCulture);
            return suffix == '%' ? n / 100 : n;
        }

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long UnixTimeNow()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>The base64 data of an image data URL ("data:image/png;base64,..."), or the text unchanged.</summary>
        public static string ProcessBase64Image(string dataUrl)
        {
            int comma = dataUrl.IndexOf(',');
            return dataUrl.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma >= 0 ? dataUrl.Substring(comma + 1) : dataUrl;
        }

        /// <summary>Creates the directory (and its parents) if it does not exist.</summary>
        public static void CheckDir(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
