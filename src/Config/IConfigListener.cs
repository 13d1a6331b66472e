using RD06.Configure.Model;

namespace RD06.Configure.Config
{
    /// <summary>
    /// Analisys object callback
    /// </summary>
    public interface IConfigListener
    {
        /// <summary>
        /// Read config data parsed
        /// </summary>
        /// <param name="commandID">command id</param>
        /// <param name="command">command, null when the request could not be sent</param>
        void OnReadConfig(string commandID, Command command);
        /// <summary>
        /// Write config result
        /// </summary>
        /// <param name="commandID">command id</param>
        /// <param name="status">true when the device accepted it</param>
        /// <param name="data">message</param>
        void OnWriteConfig(string commandID, bool status, string data);
    }
}
