using RD06.Configure.Model;
using System.Collections.Generic;
using System.Linq;

namespace RD06.Configure.Config
{
    /// <summary>
    /// Analisys object default class
    /// </summary>
    public abstract class IConfigBase
    {
        /// <summary>
        /// Command list
        /// </summary>
        public List<Command> CommandList { get; set; }
        /// <summary>
        /// Reprogram password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Analysis response data
        /// </summary>
        public abstract void Analysis(string data);
        /// <summary>
        /// Read all config data
        /// </summary>
        public abstract void ReadConfig();
        /// <summary>
        /// Read  current config data
        /// </summary>
        public abstract void ReadConfig(string commandID);
        /// <summary>
        /// Write config data
        /// </summary>
        public abstract void WriteConfig(Command command);
        /// <summary>
        /// Find command
        /// </summary>
        /// <param name="commandId">command id</param>
        public Command GetCommand(string commandId)
        {
            try
            {
                // First throws when nothing matches, and the catch turns that into null. A null
                // CommandList also ends in the catch. With duplicate IDs, the earliest entry in
                // list order is returned.
                return CommandList.Where(a => a.CommandID == commandId).First();
            }
            catch
            {
                return null;
            }
        }
    }
}
