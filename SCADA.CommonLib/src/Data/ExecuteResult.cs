namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// 执行结果
    /// </summary>
    public class ExecuteResult
    {
        /// <summary>
        /// 是否执行成功
        /// </summary>
        public bool IsSucceed { get; set; }

        /// <summary>
        /// 错误信息(异常或文本)
        /// </summary>
        public object ErrorMessage { get; set; }

        /// <summary>
        /// 影响的行数
        /// </summary>
        public int AffectedRows { get; set; }

        public static implicit operator bool(ExecuteResult result)
        {
            return result != null && result.IsSucceed;
        }

        public static implicit operator ExecuteResult(bool isSucceed)
        {
            return new ExecuteResult() { IsSucceed = isSucceed };
        }

        public override string ToString()
        {
            return IsSucceed ? "OK" : $"{ErrorMessage}";
        }
    }

    /// <summary>
    /// 带返回值的执行结果
    /// </summary>
    public class ExecuteResult<T> : ExecuteResult
    {
        public ExecuteResult()
        {
        }

        public ExecuteResult(T returnValue)
        {
            ReturnValue = returnValue;
            IsSucceed = true;
        }

        /// <summary>
        /// 返回值
        /// </summary>
        public T ReturnValue { get; set; }

        public static implicit operator ExecuteResult<T>(T returnValue)
        {
            return new ExecuteResult<T>(returnValue);
        }

        public static implicit operator T(ExecuteResult<T> result)
        {
            return result == null ? default : result.ReturnValue;
        }
    }
}
