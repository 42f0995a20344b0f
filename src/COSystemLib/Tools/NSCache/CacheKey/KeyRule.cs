namespace COSystemLib.Tools.NSCache.CacheKey
{
    /// <summary>
    /// 系统缓存键
    /// </summary>
    public enum SystemCacheKey
    {
        PageDocuments
    }

    /// <summary>
    /// 缓存键规则
    /// </summary>
    public class KeyRule
    {
        /// <summary>
        /// 缓存键 (前缀)
        /// </summary>
        public static string GenKey(SystemCacheKey key)
        {
            return "COSystem_" + key.ToString();
        }
    }
}
