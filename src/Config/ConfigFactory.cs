using WXJ.SerialPort;

namespace RD06.Configure.Config
{
    /// <summary>
    /// Analisys object instance
    /// </summary>
    public class ConfigFactory
    {
        /// <summary>
        /// Get analisys object instance
        /// </summary>
        /// <param name="typeName">RD06</param>
        /// <param name="serialPort">port object</param>
        /// <param name="listener">callback object</param>
        /// <returns>analisys object</returns>
        public static IConfigBase GetConfigInstantiation(string typeName,
            SerialPortServer serialPort,
            IConfigListener listener)
        {
            // Only the exact, case-sensitive name "RD06" produces an instance. Any other name,
            // including null, returns null, so callers must check the result.
            if (typeName == "RD06")
            {
                return new Protocol.RD06(serialPort, listener);
            }
            return null;
        }
    }
}
