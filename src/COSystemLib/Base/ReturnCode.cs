namespace COSystemLib.Base
{
    /// <summary>
    /// 执行结果
    /// </summary>
    public class ReturnCode
    {
        /// <summary>
        /// 结果代码：成功时为返回或改变的行数，出错时为 FuncReturnCode.Error
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 结果说明
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// 结果代码
    /// </summary>
    public class FuncReturnCode
    {
        public const int Succeed = 100;
        public const int Exception = -101;
        public const int Error = -102;
    }
}
