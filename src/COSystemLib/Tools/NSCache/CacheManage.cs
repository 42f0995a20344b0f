/*
 * Wraps the ASP.NET runtime cache with a configuration switch and a removal of every entry whose
 * key begins with one of the given prefixes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace COSystemLib.Tools.NSCache
{
    /// <summary>
    /// 缓存管理 (HttpRuntime.Cache)
    /// </summary>
    public class CacheManage
    {
        /// <summary>
        /// 是否启用缓存 (appSetting CacheEnabled)
        /// </summary>
        public static bool isCacheEnabled
        {
            // Only the appSetting value "true", in any letter case, turns caching on; a missing
            // key reads as null and leaves it off.
            get { return string.Equals(ConfigurationManager.AppSettings["CacheEnabled"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// 删除键以其中之一开头的缓存
        /// </summary>
        public static void DeleteLike(List<string> keys)
        {
            // Keys are collected first and removed afterwards, so the cache is not changed while
            // it is being enumerated.
            List<string> remove = new List<string>();
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                // StartsWith without a comparison argument compares in the current culture.
                if (keys.Exists(key => entry.Key.ToString().StartsWith(key)))
                    remove.Add(entry.Key.ToString());
            }
            foreach (string key in remove)
                HttpRuntime.Cache.Remove(key);
        }
    }
}
