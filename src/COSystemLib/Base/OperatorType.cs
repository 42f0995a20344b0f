namespace COSystemLib.Base
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum OperatorType
    {
        Select,
        Insert,
        Update,
        Delete
    }

    /// <summary>
    /// 日志类型
    /// </summary>
    public enum LoggerType
    {
        Log,
        Insert,
        Edit
    }
}
