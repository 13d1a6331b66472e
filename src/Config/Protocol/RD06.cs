/*
 * Configures an RD06 device over a serial port and turns its text replies into editable Command
 * templates. ReadConfig sends "#DE" for all settings or "#D5" plus an id for one, and WriteConfig
 * sends a command with "$$$$$$" replaced by Password. Each of them clears the shared reply buffer
 * and records Status and CommandID. Analysis collects incoming text until "CMD OK" arrives, then
 * runs the section parsers (Status 1) or AnalysisStatus (Status 2) and empties the buffer. Parsers
 * update entries of CommandList, which the constructor loads first, and report them through
 * OnReadConfig; write outcomes go through OnWriteConfig.
 */
using RD06.Configure.Model;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using WXJ.SerialPort;

namespace RD06.Configure.Config.Protocol
{
    /// <summary>
    /// Analysis RD06 data
    /// </summary>
    public class RD06 : IConfigBase
    {
        /// <summary>
        /// Port object
        /// </summary>
        private SerialPortServer _SerialPort;
        /// <summary>
        /// Callback object
        /// </summary>
        private IConfigListener _Listener;
        /// <summary>
        /// Current status
        /// {0:Waiting to request,1:Requests already sent back to the new data,2:Has sent programming request}
        /// </summary>
        public int Status { get; private set; }
        /// <summary>
        /// Send to cmd ID
        /// </summary>
        public string CommandID { get; private set; }
        /// <summary>
        /// Cache data
        /// </summary>
        private StringBuilder _Buffer = new StringBuilder();
        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="serialPort">port object</param>
        /// <param name="listener">Callback object</param>
        public RD06(SerialPortServer serialPort, IConfigListener listener)
        {
            // The port and listener are kept for every later request; the listener may be null,
            // and each callback site checks for that before calling it.
            _SerialPort = serialPort;
            _Listener = listener;
            // In state 0 no request is outstanding, so Analysis parses nothing and only empties
            // the buffer once a "CMD OK" reply completes.
            Status = 0;
            // CommandList must exist before any reply is parsed, because each parser and
            // GetCommand search it and report nothing for an id that is not there.
            LoadCommand();
        }
        /// <summary>
        /// Analysis response data
        /// </summary>
        /// <param name="data">response data</param>
        public override void Analysis(string data)
        {
            // Replies can arrive in several chunks and possibly from different threads, so
            // appending, checking and parsing happen under one lock and each chunk is handled in
            // turn.
            lock (this)
            {
                _Buffer.Append(data);
                // The whole accumulated text is searched, not just the new chunk, so a "CMD OK"
                // split across two chunks is still found. Until it appears, the partial reply
                // stays buffered and nothing is reported.
                if (!_Buffer.ToString().Contains("CMD OK"))
                {
                    return;
                }
                // Status tells which kind of request the buffered reply answers: 1 after
                // ReadConfig, 2 after WriteConfig.
                if (Status == 1)
                {
                    #region read all config data
                    // For a full read ("DE") every parser runs, and the listener gets one
                    // OnReadConfig per section in this order. For a single read only the parser
                    // whose id equals CommandID runs; ReadConfig("015"), for example, runs
                    // Analysis_015 alone. Parsers for 001, 500, 990 and 991 build fixed templates,
                    // so they report on every full read even when the reply has no section for
                    // them.
                    if (CommandID == "DE") { Analysis_001(); }
                    if (CommandID == "004" || CommandID == "DE") { Analysis_004(); }
                    if (CommandID == "005" || CommandID == "DE") { Analysis_005(); }
                    if (CommandID == "008" || CommandID == "DE") { Analysis_008(); }
                    if (CommandID == "015" || CommandID == "DE") { Analysis_015(); }
                    if (CommandID == "018" || CommandID == "DE") { Analysis_018(); }
                    if (CommandID == "019" || CommandID == "DE") { Analysis_019(); }
                    if (CommandID == "050" || CommandID == "DE") { Analysis_050(); }
                    if (CommandID == "127" || CommandID == "DE") { Analysis_127(); }
                    if (CommandID == "136" || CommandID == "DE") { Analysis_136(); }
                    if (CommandID == "147" || CommandID == "DE") { Analysis_147(); }
                    if (CommandID == "148" || CommandID == "DE") { Analysis_148(); }
                    if (CommandID == "600" || CommandID == "DE") { Analysis_600(); }
                    if (CommandID == "DE") { Analysis_500(); }
                    if (CommandID == "DE") { Analysis_801(); }
                    if (CommandID == "DE") { Analysis_990(); }
                    if (CommandID == "DE") { Analysis_991(); }
                    #endregion
                }
                else if (Status == 2)
                {
                    //write
                    AnalysisStatus();
                }
                // Reached after any reply containing "CMD OK", whatever the Status, so the next
                // reply is parsed from an empty buffer.
                _Buffer.Clear();
            }
        }
        /// <summary>
        /// Read all config data
        /// </summary>
        public override void ReadConfig()
        {
            // Leftover text from an earlier unfinished reply is dropped so it cannot mix with the
            // reply to this request.
            _Buffer.Clear();
            // Status and CommandID change only when the write to the port succeeds. On failure
            // they keep their previous values, and the listener gets a null command for "DE".
            if (_SerialPort.Write("#DE"))
            {
                Status = 1;
                CommandID = "DE";
            }
            else
            {
                if (_Listener != null)
                { _Listener.OnReadConfig("DE", null); }
            }
        }
        /// <summary>
        /// Read  current config data
        /// </summary>
        public override void ReadConfig(string commandID)
        {
            _Buffer.Clear();
            // The single-setting request is "#D5" followed by the id, e.g. "#D5015" for id "015".
            if (_SerialPort.Write("#D5" + commandID))
            {
                Status = 1;
                CommandID = commandID;
            }
            else
            {
                // On a failed port write the listener is told with a null command, and the
                // previous Status and CommandID stay in place.
                if (_Listener != null)
                { _Listener.OnReadConfig(commandID, null); }
            }
        }
        /// <summary>
        /// Write config data
        /// </summary>
        public override void WriteConfig(Command command)
        {
            _Buffer.Clear();
            // The "$$$$$$" placeholder that every parser puts into a template is replaced with
            // Password here. For example, a template of "*$$$$$$,018,60#" with Password "111111"
            // is sent as "*111111,018,60#". If Password is null, String.Replace removes the
            // placeholder.
            if (_SerialPort.Write(command.CommandContent.Replace("$$$$$$", Password)))
            {
                Status = 2;
                CommandID = command.CommandID;
                // Commands with IsResponse true (the Command default) wait for the device's reply,
                // whose outcome AnalysisStatus reports. Commands with IsResponse false are
                // reported as succeeded as soon as the port write succeeds.
                if (command.IsResponse) { return; }
                if (_Listener != null)
                { _Listener.OnWriteConfig(command.CommandID, true, null); }
            }
            else
            {
                // A failed port write is reported as a failed write at once, and Status is not
                // moved to 2.
                if (_Listener != null)
                { _Listener.OnWriteConfig(command.CommandID, false, null); }
            }
        }
        /// <summary>
        /// Load command list
        /// </summary>
        private void LoadCommand()
        {
            // A fresh list of 20 commands is built with IDs 1 to 20 in insertion order. Each entry
            // starts with empty CommandContent and IsResponse true until a parser fills its
            // template.
            CommandList = new List<Command>();
            var i = 1;
            CommandList.Add(new Command() { ID = i, CommandID = "001", CommandName = "Modify Password" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "004", CommandName = "Set low power alarm" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "005", CommandName = "Transmission Method" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "008", CommandName = "Extend" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "015", CommandName = "Set IP Address & port number" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "018", CommandName = "Gprs Interval" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "019", CommandName = "TCP/UDP Model" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "050", CommandName = "Set WiFi" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "127", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "136", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "142", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "144", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "145", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "146", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "147", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "148", CommandName = "" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "500", CommandName = "Clear Queue" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "600" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "990", CommandName = "Initialization mechine" }); i++;
            CommandList.Add(new Command() { ID = i, CommandID = "991", CommandName = "Reboot by SMS command" }); i++;
        }
        /// <summary>
        /// Analysis "001" data
        /// </summary>
        private void Analysis_001()
        {
            try
            {
                Command item = GetCommand("001");
                if (item != null)
                {
                    // The "001" template uses a fixed "000000" value rather than anything from the
                    // reply, so it is produced on every full read.
                    string strCommand = string.Format("*$$$$$$,001,{0}#", "000000");
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                // Each parser has its own try block, so a failure in one section is logged and
                // gives no callback for it, while the remaining parsers still run.
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "004" data
        /// </summary>
        private void Analysis_004()
        {
            try
            {
                // A parser does nothing when its section header is absent. A single-setting read
                // therefore reports nothing if the device replies without that section.
                if (!_Buffer.ToString().Contains("ComdType:004"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                // IndexOf cannot return -1 here because Contains was checked first. The two
                // Substring calls cut the text to what follows this section's header, so the
                // labels below are looked up from this section onward.
                strData = strData.Substring(strData.IndexOf("ComdType:004"));
                strData = strData.Substring("ComdType:004".Length);
                //
                Command item = GetCommand("004");
                if (item != null)
                {
                    // The value Find returns for "Voltage:" becomes the third field. A value of
                    // "3.6", for example, gives "*$$$$$$,004,3.6#".
                    string strCommand = string.Format("*$$$$$$,004,{0}#", strData.Find("Voltage:", "\r\n"));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "005" data
        /// </summary>
        private void Analysis_005()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:005"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:005"));
                strData = strData.Substring("ComdType:005".Length);
                //
                Command item = GetCommand("005");
                if (item != null)
                {
                    // Only the exact value "WIFI" maps to "0"; any other value, including an empty
                    // one, maps to "1".
                    string strCommand = string.Format("*$$$$$$,005,{0}#", strData.Find("Type:", "\r\n") == "WIFI" ? "0" : "1");
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "008" data
        /// </summary>
        private void Analysis_008()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:008"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:008"));
                strData = strData.Substring("ComdType:008".Length);
                //
                Command item = GetCommand("008");
                if (item != null)
                {
                    // The seven values for labels a: through g: are joined with no separators
                    // between them, in that fixed order.
                    string strCommand = string.Format("*$$$$$$,008,{0}{1}{2}{3}{4}{5}{6}#", strData.Find("a:", "\r\n", true), strData.Find("b:", "\r\n", true), strData.Find("c:", "\r\n", true), strData.Find("d:", "\r\n", true), strData.Find("e:", "\r\n", true), strData.Find("f:", "\r\n", true), strData.Find("g:", "\r\n", true));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "015" data
        /// </summary>
        private void Analysis_015()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:015"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:015"));
                strData = strData.Substring("ComdType:015".Length);
                //
                Command item = GetCommand("015");
                if (item != null)
                {
                    // Three comma-separated fields in this order: Mode, the IP or domain name read
                    // with Find2, and Port.
                    string strCommand = string.Format("*$$$$$$,015,{0},{1},{2}#", strData.Find("Mode:", "\r\n", true), strData.Find2("IP/Domain Name:", "\r\n"), strData.Find("Port:", "\r\n"));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "018" data
        /// </summary>
        private void Analysis_018()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:018"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:018"));
                strData = strData.Substring("ComdType:018".Length);
                //
                Command item = GetCommand("018");
                if (item != null)
                {
                    // Both 018 and 127 read a "timeinterval:" label, but each reads from just
                    // after its own header, because strData was cut there.
                    string strCommand = string.Format("*$$$$$$,018,{0}#", strData.Find("timeinterval:", "\r\n"));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "019" data
        /// </summary>
        private void Analysis_019()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:019"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:019"));
                strData = strData.Substring("ComdType:019".Length);
                //
                Command item = GetCommand("019");
                if (item != null)
                {
                    // The value found after "TCP:" becomes the single field of the 019 template.
                    string strCommand = string.Format("*$$$$$$,019,{0}#", strData.Find("TCP:", "\r\n", true));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "050" data
        /// </summary>
        private void Analysis_050()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:050"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:050"));
                strData = strData.Substring("ComdType:050".Length);
                //
                Command item = GetCommand("050");
                if (item != null)
                {
                    // The network name and password are both read with Find2 and written as two
                    // comma-separated fields.
                    string strCommand = string.Format("*$$$$$$,050,{0},{1}#", strData.Find2("Name:", "\r\n"), strData.Find2("Password:", "\r\n"));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "127" data
        /// </summary>
        private void Analysis_127()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:127"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:127"));
                strData = strData.Substring("ComdType:127".Length);
                //
                Command item = GetCommand("127");
                if (item != null)
                {
                    // Same label as 018, but taken from text that starts after the "ComdType:127"
                    // header.
                    string strCommand = string.Format("*$$$$$$,127,{0}#", strData.Find("timeinterval:", "\r\n", false));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "136" data
        /// </summary>
        private void Analysis_136()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:136"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:136"));
                strData = strData.Substring("ComdType:136".Length);
                //
                Command item = GetCommand("136");
                if (item != null)
                {
                    // The value after "Mode:" in the 136 section becomes the only field.
                    string strCommand = string.Format("*$$$$$$,136,{0}#", strData.Find("Mode:", "\r\n", true));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "141" data
        /// </summary>
        private void Analysis_141()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:141"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:141"));
                strData = strData.Substring("ComdType:141".Length);
                //
                Command item = GetCommand("141");
                // GetCommand returns null for an id not in CommandList, and in that case the
                // section is skipped without a callback.
                if (item != null)
                {
                    // The value after "value:" becomes the only field of the 141 template.
                    string strCommand = string.Format("*$$$$$$,141,{0}#", strData.Find("value:", "\r\n", true));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "147" data
        /// </summary>
        private void Analysis_147()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:147"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:147"));
                strData = strData.Substring("ComdType:147".Length);
                //
                Command item = GetCommand("147");
                if (item != null)
                {
                    // The template always starts with the fixed value 1. Channel tag ids, if any,
                    // follow after a "|" separator.
                    string strCommand = "*$$$$$$,147,1#";
                    // A non-numeric count makes Convert.ToInt32 throw. The catch below then logs
                    // it, and no 147 callback is made.
                    var iItemCount = Convert.ToInt32(strData.Find("count:", "\r\n"));
                    if (iItemCount > 0)
                    {
                        strCommand += "|";
                        // Channels 1 to 100 are scanned. The trailing space in "Channel:n " keeps
                        // "Channel:1" from matching "Channel:10". For a present channel, the value
                        // after the next "Tag ID:" is appended, and strData is moved past that
                        // label so the following channel reads the next tag. For a missing
                        // channel, " ," is appended so positions are kept.
                        for (int i = 0; i < 100; i++)
                        {
                            if (strData.Contains("Channel:" + (i + 1) + " "))
                            {
                                strCommand += strData.Find("Tag ID:", "\r\n") + ",";
                                strData = strData.Substring(strData.IndexOf("Tag ID:") + "Tag ID:".Length);
                            }
                            else
                            {
                                strCommand += " ,";
                            }
                        }
                        // Only the final comma is removed. For example, if only channels 1 and 3
                        // carry tags T1 and T3, the result is "*$$$$$$,147,1#|T1, ,T3" followed by
                        // 97 " ," groups, and it ends in a space.
                        strCommand = strCommand.Trim(',');
                    }
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "148" data
        /// </summary>
        private void Analysis_148()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:148"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:148"));
                strData = strData.Substring("ComdType:148".Length);
                //
                Command item = GetCommand("148");
                if (item != null)
                {
                    // The value after "time:" becomes the single field of the 148 template.
                    string strCommand = string.Format("*$$$$$$,148,{0}#", strData.Find("time:", "\r\n"));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "500" data
        /// </summary>
        private void Analysis_500()
        {
            try
            {
                Command item = GetCommand("500");
                if (item != null)
                {
                    // With no format arguments, string.Format returns the literal, so the 500
                    // template has no fields.
                    string strCommand = string.Format("*$$$$$$,500#");
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "600" data
        /// </summary>
        private void Analysis_600()
        {
            try
            {
                if (!_Buffer.ToString().Contains("ComdType:600"))
                {
                    return;
                }
                string strData = _Buffer.ToString();
                strData = strData.Substring(strData.IndexOf("ComdType:600"));
                strData = strData.Substring("ComdType:600".Length);
                //
                Command item = GetCommand("600");
                if (item != null)
                {
                    // Two fields: the value after "state:" and then the value after
                    // "timeinterval:" from the 600 section.
                    string strCommand = string.Format("*$$$$$$,600,{0},{1}#", strData.Find("state:", "\r\n", true), strData.Find("timeinterval:", "\r\n"));
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "801" data
        /// </summary>
        private void Analysis_801()
        {
        }
        /// <summary>
        /// Analysis "990" data
        /// </summary>
        private void Analysis_990()
        {
            try
            {
                Command item = GetCommand("990");
                if (item != null)
                {
                    // The "990" template carries the fixed value "099" and does not depend on the
                    // reply.
                    string strCommand = string.Format("*$$$$$$,990,{0}#", "099");
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis "991" data
        /// </summary>
        private void Analysis_991()
        {
            try
            {
                Command item = GetCommand("991");
                if (item != null)
                {
                    // A fixed template with no fields, produced on every full read.
                    string strCommand = string.Format("*$$$$$$,991#");
                    item.ModifyCommandContent(strCommand);
                    if (_Listener != null)
                    { _Listener.OnReadConfig(item.CommandID, item); }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
        /// <summary>
        /// Analysis status 
        /// </summary>
        /// <returns>status</returns> 
        private bool AnalysisStatus()
        {
            try
            {
                // Analysis calls this only after "CMD OK" has appeared, so this check passes on
                // that path. It returns false for a buffer without it.
                if (!_Buffer.ToString().Contains("CMD OK"))
                {
                    return false;
                }
                // The checks run in a fixed order and the first match decides the outcome. "DE"
                // and the field-less 500, 990 and 991 commands are counted as succeeded on "CMD
                // OK" alone.
                if (CommandID == "DE")
                {
                    if (_Listener != null)
                    { _Listener.OnWriteConfig(CommandID, true, null); }
                    return true;
                }
                if (CommandID == "500" || CommandID == "990" || CommandID == "991")
                {
                    if (_Listener != null)
                    { _Listener.OnWriteConfig(CommandID, true, null); }
                    return true;
                }
                // When the reply echoes this command's section, the four error phrases are matched
                // against the lowercased text, literally and spacing included. Any match reports
                // failure; otherwise the write is reported as succeeded.
                if (!string.IsNullOrEmpty(CommandID) && _Buffer.ToString().Contains("ComdType:" + CommandID))
                {
                    if (_Buffer.ToString().ToLower().Contains("the element of command is error!")
                        || _Buffer.ToString().ToLower().Contains("the command formart is error!")
                        || _Buffer.ToString().ToLower().Contains("command resolution failure!")
                        || _Buffer.ToString().ToLower().Contains("there is no such  command!"))
                    {
                        if (_Listener != null)
                        { _Listener.OnWriteConfig(CommandID, false, null); }
                        return true;
                    }
                    if (_Listener != null)
                    { _Listener.OnWriteConfig(CommandID, true, null); }
                    return true;
                }
                // The password error phrase is checked only when the reply has no section for this
                // command.
                if (!string.IsNullOrEmpty(CommandID) && _Buffer.ToString().ToLower().Contains("the password is error!"))
                {
                    if (_Listener != null)
                    { _Listener.OnWriteConfig(CommandID, false, null); }
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
            // Reached when no rule matched or an exception was logged. No callback is made in
            // either case, and Analysis still clears the buffer.
            return false;
        }
    }
}
