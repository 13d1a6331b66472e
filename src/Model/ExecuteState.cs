namespace RD06.Configure.Model
{
    /// <summary>
    /// Execute state, the values of Command.Status
    /// {1:Sending,2:Success,3:Failed}
    /// </summary>
    public enum ExecuteState
    {
        /// <summary>
        /// Sending
        /// </summary>
        Writing = 1,
        /// <summary>
        /// Success
        /// </summary>
        WriteSucceed = 2,
        /// <summary>
        /// Failed
        /// </summary>
        WriteFailed = 3
    }
}
