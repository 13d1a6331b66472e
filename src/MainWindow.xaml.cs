/*
 * Connects to a device over a serial port, logs in with a password, reads the device's identity
 * and settings into form fields, and writes edited settings back one command at a time or as a
 * batch. Button handlers start background tasks that send commands through _Config and then poll
 * shared flags once a second. Those flags are IsExecute, IsExecuteSucceed, IsAllReading,
 * IsAllWriting, IsReadingCommand and IsWritingCommand. Received text goes to _Config.Analysis, and
 * OnReadConfig and OnWriteConfig set the flags and update CommandList. Connecting runs Run,
 * VerifyPassword, ReadDeviceInfo and then ReadAllConfig; the two middle steps start the next step
 * only on success and call Stop otherwise. ShowAllConfig and GetCommandContent move CommandList
 * values onto the screen, and CheckCommand and UpdateAllConfig move the screen's values back into
 * CommandList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.IO.Ports;
using WXJ.SerialPort;
using System.Threading;
using RD06.Configure.Config;
using RD06.Configure.Config.Protocol;
using RD06.Configure.Model;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using MahApps.Metro.Controls;

namespace RD06.Configure
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow, IConfigListener
    {
        /// <summary>
        /// Null until Run creates it, and set back to null by the closed handler before it calls
        /// Stop, so Stop disposes a port only when one is still held.
        /// </summary>
        private SerialPortServer _SerialPort;
        /// <summary>
        /// The window's own list of the protocol's commands, refilled on each Run. Read results,
        /// write statuses and edited form values are all stored here, and every lookup is by
        /// CommandID.
        /// </summary>
        public List<Command> CommandList { get; set; }
        /// <summary>
        /// Set only in the port's OnRunning handler and cleared in its closed handler. Received
        /// data, VerifyPassword, ReadDeviceInfo, ReadAllConfig and the batch-write button all check
        /// it before doing anything.
        /// </summary>
        public bool IsRunning=false;
        /// <summary>
        /// True while ReadAllConfig's task runs. It blocks the batch-write and per-command buttons,
        /// and it makes a 600 reply end the full read in OnReadConfig.
        /// </summary>
        public bool IsAllReading = false;
        /// <summary>
        /// True from the batch-write click until MultipleWrite's loop exits. That loop keeps
        /// running only while this flag stays set.
        /// </summary>
        public bool IsAllWriting = false;
        /// <summary>
        /// Set by btnReadCommand and cleared by OnReadConfig when the reply arrives, or by the
        /// timeout task when none does.
        /// </summary>
        public bool IsReadingCommand = false;
        /// <summary>
        /// Set by the single-command, 147 add and 147 delete handlers, and cleared by OnWriteConfig
        /// or by their timeout tasks.
        /// </summary>
        public bool IsWritingCommand = false;
        /// <summary>
        /// Both callbacks return at once while this is false, so a reply that arrives after a wait
        /// has ended does not change CommandList. btnCommand_Click also refuses to send while it is
        /// true.
        /// </summary>
        public bool IsExecute = false;
        /// <summary>
        /// One result flag shared by every operation. Each operation clears it before sending, a
        /// callback or the batch loop sets it, and the waiting task checks it once a second to end
        /// its wait early.
        /// </summary>
        public bool IsExecuteSucceed = false;
        /// <summary>
        /// Copied from the login box in VerifyPassword. It goes in front of the login command and
        /// of the 801 query that ReadDeviceInfo sends.
        /// </summary>
        public string Password = "";
        /// <summary>
        /// Filled by ReadDeviceInfo only with a value of exactly 15 characters. Both this and
        /// DeviceVersion must be non-empty before ReadAllConfig runs.
        /// </summary>
        public string IMEI = "";
        public string DeviceVersion = "";
        /// <summary>
        /// Every received string is appended here. Only ReadDeviceInfo clears it, once before each
        /// query, so its search sees only text that arrived after the query was sent.
        /// </summary>
        public StringBuilder Buffer = new StringBuilder();
        /// <summary>
        /// Protocol object bound to the current port, created again on each Run with the password
        /// typed at that moment.
        /// </summary>
        private IConfigBase _Config;
        // Multiple Write
        private int MultipleWrite_Index;
        /// <summary>
        /// Set to true by MultipleWrite_Command once its command has finished, whether it passed or
        /// failed. This lets the batch loop send the next entry, so only one batch command is ever
        /// in flight.
        /// </summary>
        private bool MultipleWrite_IsNext;
        /// <summary>
        /// Set to true when a batch command fails or throws. The batch loop checks it before
        /// anything else and ends with IsExecuteSucceed still false.
        /// </summary>
        private bool MultipleWrite_IsExit;
        /// <summary>
        /// Null while the log window is closed. InputLog writes only when this field holds a
        /// window.
        /// </summary>
        private SerialInputData _SerialInputData;

        /// <summary>
        /// Lets the port's data handler marshal InputLog onto the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void AppendTextDelegate(String str);

        public MainWindow()
        {
            InitializeComponent();
            this.Title = string.Format("RD06_WiFi CONFIG TOOL v:{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString(2));
            try
            {
                // If Init throws, the user sees a dialog but the window still opens, possibly
                // without its port list or channel list.
                Init();
            }
            catch (Exception ex)
            {
                MessageBox.Show("initialization failed!", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Leaves the read, batch-write and per-command controls disabled until Run succeeds in
        /// opening a connection. The port list is refreshed every time its drop-down opens.
        /// </summary>
        public void Init()
        {
            LoadCOM();
            cbbCom.DropDownOpened += cbbCom_DropDownOpened;
            this.btnRead.IsEnabled = false;
            this.btnMulWrite.IsEnabled = false;
            this.CanvasCommands.IsEnabled = false;
            CommandList = new List<Command>();
            // The channel box holds the text "1" to "100". SelectedIndex 0 shows "1", and index 99
            // shows "100". GetCommandContent uses the index as a tag position, while the 147 add
            // and delete commands send the text.
            String[] channels = new String[100];
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i] = (i + 1) + "";
            }
            this.cbb_147_ChannelID.ItemsSource = channels;
        }

        public void LoadCOM()
        {
            try
            {
                string[] coms = SerialPort.GetPortNames();
                // Reversed so that the last name GetPortNames returns is selected first. For
                // example, [COM1, COM3] selects COM3. A failure is only logged and leaves the list
                // as it was.
                Array.Reverse(coms);
                cbbCom.ItemsSource = coms;
                cbbCom.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, "Can't get a serial port information,error:" + ex.Message);
            }
        }

        /// <summary>
        /// Baud rate is fixed at 9600. The UI switches to its connected state before the port is
        /// opened, and VerifyPassword then starts the login chain.
        /// </summary>
        public void Run()
        {
            try
            {
                string com = cbbCom.SelectedValue.ToString();
                int baudRate = 9600;
                // Read here so that _Config gets the password typed at connect time.
                // VerifyPassword reads the box again into the Password field.
                string strPassword = txtPassword.Text;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    cbbCom.IsEnabled = false;
                    txtPassword.IsEnabled = false;
                    BitmapImage img = new BitmapImage(new Uri("/Resources/Images/Power_ShutDown.png", UriKind.Relative));
                    imgPowerON.Source = img;
                    btnOpen.ToolTip = "Close";
                    btnRead.IsEnabled = true;
                    this.btnMulWrite.IsEnabled = true;
                    this.CanvasCommands.IsEnabled = true;
                }));
                // Handlers are attached before Run so that any event Run raises reaches this
                // window.
                _SerialPort = new SerialPortServer(com, baudRate);
                _SerialPort.OnRunning += _SerialPort_OnRunning;
                _SerialPort.OnRevData += _SerialPort_OnRevData;
                _SerialPort.OnClosed += _SerialPort_OnClosed;
                _SerialPort.Run();
                // The window passes itself as the listener, so replies the protocol object parses
                // come back through OnReadConfig and OnWriteConfig.
                _Config = new RD06.Configure.Config.Protocol.RD06(_SerialPort, this);
                _Config.Password = strPassword;
                // Replaces any commands from an earlier connection with this protocol object's
                // commands. When the protocol object has no list, the old entries stay.
                if (_Config.CommandList != null)
                {
                    this.CommandList.Clear();
                    foreach (Command item in _Config.CommandList)
                    {
                        this.CommandList.Add(item);
                    }
                }

                // Starts the chain VerifyPassword, then ReadDeviceInfo, then ReadAllConfig; any
                // failure in it calls Stop.
                VerifyPassword();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
                MessageBox.Show("Connection device error!", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void _SerialPort_OnRunning()
        {
            IsRunning = true;
        }

        /// <summary>
        /// Runs on the port's thread. The data is logged on the UI thread, added to Buffer for
        /// ReadDeviceInfo's search, and then parsed by _Config. Anything received before OnRunning
        /// has fired is dropped.
        /// </summary>
        private void _SerialPort_OnRevData(string data)
        {
            try
            {
                if (IsRunning)
                {
                    this.Dispatcher.Invoke(new AppendTextDelegate(this.InputLog), data);
                    Buffer.Append(data);
                    _Config.Analysis(data);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
            }
        }

        private void _SerialPort_OnClosed(string message)
        {
            // The port is nulled before Stop is called, so Stop does not dispose a port that is
            // already closing. An empty message closes without a dialog.
            IsRunning = false;
            _SerialPort = null;
            if (!string.IsNullOrEmpty(message))
            {
                MessageBox.Show(message, "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Stop();
        }

        /// <summary>
        /// Clears the four operation flags and restores the disconnected UI. Stop itself does not
        /// change IsRunning or IsExecute.
        /// </summary>
        public void Stop()
        {
            if (_SerialPort != null)
            {
                _SerialPort.Dispose("");
            }
            IsAllReading = false;
            IsAllWriting = false;
            IsReadingCommand = false;
            IsWritingCommand = false;
            this.Dispatcher.Invoke(new Action(() =>
            {
                cbbCom.IsEnabled = true;
                txtPassword.IsEnabled = true;
                BitmapImage img = new BitmapImage(new Uri("/Resources/Images/Power_ON.png", UriKind.Relative));
                imgPowerON.Source = img;
                btnOpen.ToolTip = "Connect";
                btnRead.IsEnabled = false;
                this.btnMulWrite.IsEnabled = false;
                this.CanvasCommands.IsEnabled = false;
            }));
        }

        /// <summary>
        /// Looks up the entry whose CommandID matches the reply and stores the reply's content in
        /// it on the UI thread. A single read or a full read then finishes as shown below.
        /// </summary>
        public void OnReadConfig(string commandID, Command command)
        {
            if (!IsExecute)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    foreach (Command item in CommandList)
                    {
                        if (item.CommandID == commandID)
                        {
                            item.ModifyCommandContent(command.CommandContent);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
                }
            }));

            // In a full read, the 600 reply is taken as the end of the sequence. It sets the flag
            // that ReadAllConfig polls.
            if (IsAllReading && commandID == "600")
            {

                IsExecuteSucceed = true;
                // The return keeps this reply out of the single-read branch. ReadAllConfig's task,
                // seeing IsExecuteSucceed, then stops after its current ten-second wait.
                ShowAllConfig();
                MessageBox.Show("Read Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Success for a single read is handled here. The timeout task in btnReadCommand only
            // handles failure, so this branch re-enables the command area and resets the status
            // text itself.
            if (IsReadingCommand)
            {
                IsExecuteSucceed = true;
                IsReadingCommand = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.CanvasCommands.IsEnabled = true;
                }));
                ShowAllConfig();
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Ready";
                }));
                MessageBox.Show("Read Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Sets the matching entry's status to WriteSucceed or WriteFailed from the reply's status
        /// flag. MultipleWrite_Command polls that status while it waits.
        /// </summary>
        public void OnWriteConfig(string commandID, bool status, string data)
        {
            if (!IsExecute)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    foreach (Command item in CommandList)
                    {
                        if (item.CommandID == commandID)
                        {
                            if (status)
                            {
                                item.ModifyStatus((int)ExecuteState.WriteSucceed);
                            }
                            else
                            {
                                item.ModifyStatus((int)ExecuteState.WriteFailed);
                            }
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
                }
            }));

            if (IsWritingCommand || IsAllWriting)
            {
                // A successful write of 001 changes the device password. The new value from the
                // 001 field becomes _Config.Password and the login box text, so later commands use
                // it.
                if (commandID == "001")
                {
                    if (status)
                    {
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            string password = txt_001_Password.Text;
                            _Config.Password = password;
                            txtPassword.Text = password;
                        }));
                    }
                }
            }

            // Ends a single write. The reply's status becomes the result, so a failed reply stops
            // btnWriteCommand's wait just as a successful one does, and the message here reports
            // which it was.
            if (IsWritingCommand)
            {
                IsExecuteSucceed = status;
                IsWritingCommand = false;
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this.CanvasCommands.IsEnabled = true;
                }));
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Ready";
                }));
                if (status)
                {
                    MessageBox.Show("Write Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // With no single or batch write pending, a 001 reply is the answer to
                // VerifyPassword's login check. Its status decides whether the connection continues.
                if (commandID == "001" && !IsAllWriting)
                {
                    // VerifyPassword's task polls this value. A wrong password sets it to false,
                    // and the task's own "Read Failed" dialog is skipped because the status is no
                    // longer Writing.
                    IsExecuteSucceed = status;
                    if (!status)
                    {
                        MessageBox.Show("Password is error", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the entries of CommandList one at a time on a background task that wakes once a
        /// second. Each entry is handed to MultipleWrite_Command, and the next one is sent only
        /// after that call reports it has finished.
        /// </summary>
        public void MultipleWrite()
        {
            MultipleWrite_Index = 0;
            MultipleWrite_IsNext = true;
            MultipleWrite_IsExit = false;
            IsExecute = true;
            IsExecuteSucceed = false;
            // Indices 0 to Count - 5 are sent, so the last four entries are left out. With 14
            // entries count is 9, entries 0 to 9 are written, and the loop succeeds when the index
            // reaches 10.
            int count = CommandList.Count - 5;
            Task task = new Task(() =>
            {
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Write the configuration, please wait!";
                }));
                // Stop clearing IsAllWriting also ends this loop. IsExecuteSucceed then stays
                // false and the user is told the write failed.
                while (IsAllWriting)
                {
                    // Checked before the end test, so a failure on the last entry still ends the
                    // batch as a failure.
                    if (MultipleWrite_IsExit)
                    {
                        break;
                    }
                    if (MultipleWrite_Index > count)
                    {
                        IsExecuteSucceed = true;
                        break;
                    }
                    // MultipleWrite_IsNext is false while a command is in flight, so each loop
                    // pass only sleeps until MultipleWrite_Command sets it again.
                    if (MultipleWrite_IsNext)
                    {
                        MultipleWrite_IsNext = false;
                        MultipleWrite_Command(MultipleWrite_Index);
                        MultipleWrite_Index++;
                    }
                    Thread.Sleep(1000);
                }
                // Clears both flags before the final dialog, so other operations can start even
                // while the dialog is still open.
                IsAllWriting = false;
                IsExecute = false;
                this.btnMulWrite.Dispatcher.Invoke(new Action(() =>
                {
                    this.btnMulWrite.IsEnabled = true;
                    if (IsExecuteSucceed)
                    {
                        MessageBox.Show("Write Successful", "Message", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }));
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Ready";
                }));


            });
            task.Start();

        }

        /// <summary>
        /// Sends one batch entry and waits up to five seconds for OnWriteConfig to move its status
        /// off Writing. For example, a reply after 2.3 seconds is seen on the third check. A status
        /// still below WriteSucceed after the wait is marked failed and ends the batch.
        /// </summary>
        public void MultipleWrite_Command(int i)
        {
            Task task = new Task(() =>
            {
                try
                {
                    Command command = CommandList[i];
                    // An entry with empty content is marked failed but still passed to
                    // WriteConfig, so its wait loop ends at once.
                    if (string.IsNullOrEmpty(command.CommandContent))
                    {
                        command.ModifyStatus((int)ExecuteState.WriteFailed);
                    }
                    else
                    {
                        command.ModifyStatus((int)ExecuteState.Writing);
                    }

                    _Config.WriteConfig(command);
                    for (int j = 0; j < 5; j++)
                    {
                        if (command.Status != (int)ExecuteState.Writing)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }
                    if (command.Status < (int)ExecuteState.WriteSucceed)
                    {
                        command.ModifyStatus((int)ExecuteState.WriteFailed);
                        MultipleWrite_IsExit = true;
                    }
                    // Set on success and on failure alike. After a failure the batch loop sees
                    // MultipleWrite_IsExit on its next pass and ends there.
                    MultipleWrite_IsNext = true;

                }
                catch (Exception ex)
                {
                    // Any exception ends the batch. MultipleWrite_IsNext stays false, and
                    // MultipleWrite_IsExit is what stops the loop.
                    MultipleWrite_IsExit = true;
                }
            });
            task.Start();
        }

        /// <summary>
        /// Fills every form control from CommandList on the UI thread. Missing or malformed entries
        /// come back as "" from GetCommandContent. For two-choice settings a value of "1" selects
        /// the second radio button and anything else, "" included, selects the first. A checkbox is
        /// checked only for exactly "1".
        /// </summary>
        public void ShowAllConfig()
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    txt_001_Password.Text = "" + GetCommandContent("001", 0);
                    txt_004_LowVoltage.Text = "" + GetCommandContent("004", 0);
                    rb_005_Mode_1.IsChecked = false;
                    rb_005_Mode_2.IsChecked = false;
                    if (GetCommandContent("005", 0) == "1")
                    {
                        rb_005_Mode_2.IsChecked = true;
                    }
                    else
                    {
                        rb_005_Mode_1.IsChecked = true;
                    }
                    ccb_008_SensorACK.IsChecked = false;
                    if (GetCommandContent("008", 0) == "1")
                    {
                        ccb_008_SensorACK.IsChecked = true;
                    }
                    ccb_008_Status.IsChecked = false;
                    // Positions 0, 3 and 6 of the 008 value match the layout UpdateAllConfig
                    // builds, with one flag followed by "00" each time.
                    if (GetCommandContent("008", 3) == "1")
                    {
                        ccb_008_Status.IsChecked = true;
                    }
                    ccb_008_ACK.IsChecked = false;
                    if (GetCommandContent("008", 6) == "1")
                    {
                        ccb_008_ACK.IsChecked = true;
                    }
                    rb_015_Model_1.IsChecked = false;
                    rb_015_Model_2.IsChecked = false;
                    if (GetCommandContent("015", 0) == "1")
                    {
                        rb_015_Model_2.IsChecked = true;
                    }
                    else
                    {
                        rb_015_Model_1.IsChecked = true;
                    }
                    txt_015_IP.Text = "" + GetCommandContent("015", 1);
                    txt_015_Port.Text = "" + GetCommandContent("015", 2);

                    txt_018_Interval.Text = "" + GetCommandContent("018", 0);
                    rb_019_Mode_1.IsChecked = false;
                    rb_019_Mode_2.IsChecked = false;
                    if (GetCommandContent("019", 0) == "1")
                    {
                        rb_019_Mode_2.IsChecked = true;
                    }
                    else
                    {
                        rb_019_Mode_1.IsChecked = true;
                    }
                    txt_050_Name.Text = "" + GetCommandContent("050", 0);
                    txt_050_Password.Text = "" + GetCommandContent("050", 1);
                    txt_127_Time.Text = "" + GetCommandContent("127", 0);
                    ccb_136_Status.IsChecked = false;
                    if (GetCommandContent("136", 0) == "1")
                    {
                        ccb_136_Status.IsChecked = true;
                    }

                    // Resetting to channel 0 can raise SelectionChanged. The next line then sets
                    // the tag field to the first tag either way.
                    cbb_147_ChannelID.SelectedIndex = 0;
                    txt_147_TagID.Text = "" + GetCommandContent("147", 0);
                    txt_148_Time.Text = "" + GetCommandContent("148", 0);

                    ccb_600_Mode.IsChecked = false;
                    if (GetCommandContent("600", 0) == "1")
                    {
                        ccb_600_Mode.IsChecked = true;
                    }
                    txt_600_Interval.Text = "" + GetCommandContent("600", 1);
                }));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
            }
        }

        /// <summary>
        /// Returns one field of a command's content, or "" on any failure: no matching entry, too
        /// few fields, or a null content. Ordinary IDs use comma field index + 2; for example
        /// "*$$$$$$,015,1,host,5000#" with index 2 gives "5000#", trimmed to "5000".
        /// </summary>
        public string GetCommandContent(string commandID, int index)
        {
            try
            {
                string content = CommandList.First(a => a.CommandID == commandID).CommandContent;
                if (commandID == "008")
                {
                    // For 008 the third comma field is read one character at a time. For example
                    // "*$$$$$$,008,100001#" gives "100001", and index 3 returns "0".
                    string cmd = content.Split(',')[2];
                    string s = cmd.TrimEnd('#');
                    return s.Substring(index, 1);
                }
                else if (commandID == "147")
                {
                    // For 147 the text after the first '|' is a comma-separated tag list indexed
                    // by channel position. For example, "x|t1,t2" with index 1 gives "t2".
                    string[] tags = content.Split('|')[1].Split(',');
                    return tags[index];
                }
                else
                {
                    string cmd = content.Split(',')[index + 2];
                    return cmd.TrimEnd('#');
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Checks the form fields in a fixed order and stops at the first bad one with its own
        /// message. Any text that Convert.ToInt32 cannot parse, including an empty field, throws,
        /// and the catch falls through to a general message. The result is false in both cases.
        /// </summary>
        public bool CheckCommand()
        {
            try
            {
                // Exactly six ASCII digits, so "12345" and "1234567" are both rejected.
                if (!Regex.IsMatch(txt_001_Password.Text, @"^[0-9]{6}$"))
                {
                    MessageBox.Show($"001 : Password is error", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                if (Convert.ToInt32(txt_004_LowVoltage.Text) < 250 || Convert.ToInt32(txt_004_LowVoltage.Text) > 420)
                {
                    MessageBox.Show($"004 : low power alarm voltage is error [250,420]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                // The IP text may be at most 25 characters long. It is not checked for format.
                if (txt_015_IP.Text.Length >= 26)
                {
                    MessageBox.Show($"015 : IP is error (must < 26 chars)", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                if (Convert.ToInt32(txt_015_Port.Text) < 1 || Convert.ToInt32(txt_015_Port.Text) > 65535)
                {
                    MessageBox.Show($"015 : Port is error [1,65535]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                // A value of 0 passes without a range check. Any other value must lie from 10 to
                // 6000.
                if (Convert.ToInt32(txt_018_Interval.Text) !=0)
                {
                    if (Convert.ToInt32(txt_018_Interval.Text) < 10 || Convert.ToInt32(txt_018_Interval.Text) > 6000)
                    {
                        MessageBox.Show($"018 : time interval  is error [10,6000]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                        return false;
                    }
                }
                // Both the name and the password may be up to 20 characters, and empty values
                // pass.
                if (txt_050_Name.Text.Length > 20 || txt_050_Password.Text.Length > 20)
                {
                    MessageBox.Show($"050 : WiFi name and password cannot exceed 20 characters", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                if (Convert.ToInt32(txt_127_Time.Text) < 0 || Convert.ToInt32(txt_127_Time.Text) > 6000)
                {
                    MessageBox.Show($"127 : time interval is error [0,6000]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                if (Convert.ToInt32(txt_148_Time.Text) < 1 || Convert.ToInt32(txt_148_Time.Text) > 1440)
                {
                    MessageBox.Show($"148 : time is error [1,1440]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                if (Convert.ToInt32(txt_600_Interval.Text) < 10 || Convert.ToInt32(txt_600_Interval.Text) > 9999)
                {
                    MessageBox.Show($"600 : time is error [10,9999]", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
            }
            MessageBox.Show($"Please check the parameters are wrong!", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
            return false;
        }

        /// <summary>
        /// Rebuilds the content of every known entry from the form. This happens before a batch
        /// write and before each single or 147 write, so the single entry being sent carries the
        /// current screen values. Entries with other IDs keep their content, and a parse failure is
        /// only logged, leaving the entries before it already updated.
        /// </summary>
        public void UpdateAllConfig()
        {
            try
            {
                foreach (Command command in CommandList)
                {
                    if (command.CommandID == "001")
                    {
                        command.ModifyCommandContent($"*$$$$$$,001,{txt_001_Password.Text}#");
                    }
                    else if (command.CommandID == "004")
                    {
                        command.ModifyCommandContent($"*$$$$$$,004,{txt_004_LowVoltage.Text}#");
                    }
                    else if (command.CommandID == "005")
                    {
                        command.ModifyCommandContent($"*$$$$$$,005,{((rb_005_Mode_2.IsChecked == true) ? 1 : 0)}#");
                    }
                    else if (command.CommandID == "008")
                    {
                        // Builds a six-character value with a flag at positions 0, 3 and 6. For
                        // example, SensorACK on, Status off and ACK on gives "100001", which
                        // ShowAllConfig reads back at the same positions.
                        command.ModifyCommandContent($"*$$$$$$,008,{((ccb_008_SensorACK.IsChecked == true) ? 1 : 0)}00{((ccb_008_Status.IsChecked == true) ? 1 : 0)}00{((ccb_008_ACK.IsChecked == true) ? 1 : 0)}#");
                    }
                    else if (command.CommandID == "015")
                    {
                        command.ModifyCommandContent($"*$$$$$$,015,{((rb_015_Model_2.IsChecked == true) ? 1 : 0)},{txt_015_IP.Text},{txt_015_Port.Text}#");
                    }
                    else if (command.CommandID == "018")
                    {
                        command.ModifyCommandContent($"*$$$$$$,018,{txt_018_Interval.Text}#");
                    }
                    else if (command.CommandID == "019")
                    {
                        command.ModifyCommandContent($"*$$$$$$,019,{((rb_019_Mode_2.IsChecked == true) ? 1 : 0)}#");
                    }
                    else if (command.CommandID == "050")
                    {
                        command.ModifyCommandContent($"*$$$$$$,050,{txt_050_Name.Text},{txt_050_Password.Text}#");
                    }
                    else if (command.CommandID == "127")
                    {
                        // Passed through Convert.ToInt32, so "0010" is written as "10".
                        // Non-numeric text throws, which ends the whole update.
                        command.ModifyCommandContent($"*$$$$$$,127,{Convert.ToInt32(txt_127_Time.Text)}#");
                    }
                    else if (command.CommandID == "136")
                    {
                        command.ModifyCommandContent($"*$$$$$$,136,{((ccb_136_Status.IsChecked == true) ? 1 : 0)}#");
                    }
                    else if (command.CommandID == "147")
                    {
                        // Always written with the fixed value 1, whatever the tag fields hold.
                        // Tags are changed only through the add and delete buttons.
                        command.ModifyCommandContent("*$$$$$$,147,1#");
                    }
                    else if (command.CommandID == "148")
                    {
                        command.ModifyCommandContent($"*$$$$$$,148,{txt_148_Time.Text}#");
                    }
                    else if (command.CommandID == "600")
                    {
                        command.ModifyCommandContent($"*$$$$$$,600,{((ccb_600_Mode.IsChecked == true) ? 1 : 0)},{txt_600_Interval.Text}#");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.Message);
            }
        }


        void cbbCom_DropDownOpened(object sender, EventArgs e)
        {
            LoadCOM();
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // One button both connects and disconnects, depending on IsRunning.
            if (!IsRunning)
            {
                Run();
            }
            else
            {
                Stop();
            }
        }
        private void cbb_147_ChannelID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Shows the tag stored for the chosen channel. If there is none, GetCommandContent
                // returns "" and the field is cleared.
                txt_147_TagID.Text = GetCommandContent("147", cbb_147_ChannelID.SelectedIndex);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Logs in by writing 001 with the typed password both in front of the command and as its
        /// value. It then waits up to five seconds on IsExecuteSucceed, which OnWriteConfig sets
        /// from the reply. A reply at 1.5 seconds, for example, is seen on the second check. On
        /// success it goes on to ReadDeviceInfo; on failure or any exception it calls Stop.
        /// </summary>
        public void VerifyPassword()
        {
            if (!IsRunning)
            {
                return;
            }
            Password = txtPassword.Text;
            IsExecute = true;
            IsExecuteSucceed = false;
            Task task = new Task(() =>
            {
                try
                {
                    Command cmd = null;
                    foreach (Command item in CommandList)
                    {
                        if (item.CommandID == "001")
                        {
                            cmd = item;
                            cmd.ModifyCommandContent($"*{Password},001,{Password}#");
                            cmd.ModifyStatus((int)ExecuteState.Writing);
                            break;
                        }
                    }
                    _Config.WriteConfig(cmd);
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed)
                        {
                            break;
                        }
                    }
                    // Cleared before the next step, which sets IsExecute again itself. Replies
                    // that come in between are ignored by both callbacks.
                    IsExecute = false;
                    if (IsExecuteSucceed)
                    {
                        IsExecuteSucceed = false;
                        ReadDeviceInfo();
                    }
                    else
                    {
                        // A reply reporting a wrong password marks the 001 command failed, and
                        // OnWriteConfig has already shown its own message. Only a timeout, which
                        // leaves it at Writing, reaches this dialog.
                        if (cmd.Status == (int)ExecuteState.Writing)
                        {
                            MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                        Stop();
                    }

                }
                catch (Exception ex)
                {
                    IsExecute = false;
                    Stop();
                }
            });
            task.Start();
        }

        /// <summary>
        /// Sends the 801 query with the password up to three times and reads the reply from Buffer
        /// three seconds after each send, so it takes nine seconds at most. Both values must be
        /// found before ReadAllConfig runs; otherwise "Read Failed" is shown and Stop is called.
        /// </summary>
        public void ReadDeviceInfo()
        {
            if (!IsRunning)
            {
                return;
            }
            IsExecute = true;
            IsExecuteSucceed = false;
            IMEI = "";
            DeviceVersion = "";
            Task task = new Task(() =>
            {
                try
                {
                    for (int i = 0; i < 3; i++)
                    {
                        Buffer.Clear();
                        this._SerialPort.Write($"*{Password},801#");
                        Thread.Sleep(3000);
                        // Spaces are removed before the search, so "IMEI: 12…" and "IMEI:12…" both
                        // match the "IMEI:" marker, with CRLF as the end marker. A value that is
                        // not exactly 15 characters long is ignored.
                        string tmp = StringUtil.Find(Buffer.ToString().Replace(" ", ""), "IMEI:", "\r\n", false);
                        if (!string.IsNullOrEmpty(tmp))
                        {
                            if (tmp.Length == 15)
                            {
                                IMEI = tmp;
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    this.labIMEI.Content = "IMEI : " + IMEI;
                                }));
                            }
                        }
                        // A version found on any attempt is kept, even when the IMEI is not found
                        // until a later attempt.
                        tmp = StringUtil.Find(Buffer.ToString().Replace(" ", ""), "GSMVersion:", "\r\n", false);
                        if (!string.IsNullOrEmpty(tmp))
                        {
                            DeviceVersion = tmp;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.labVer.Content = "Ver : " + DeviceVersion;
                            }));
                        }
                        if (!string.IsNullOrEmpty(IMEI) && !string.IsNullOrEmpty(DeviceVersion))
                        {
                            break;
                        }
                    }
                    IsExecute = false;
                    if (!string.IsNullOrEmpty(IMEI) && !string.IsNullOrEmpty(DeviceVersion))
                    {
                        IsExecuteSucceed = false;
                        ReadAllConfig();
                    }
                    else
                    {
                        MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        Stop();
                    }

                }
                catch (Exception ex)
                {
                    IsExecute = false;
                    Stop();
                }
            });
            task.Start();
        }

        /// <summary>
        /// Asks _Config for every setting at most twice, waiting ten seconds after each request.
        /// The flag is checked only before each request, so a 600 reply at four seconds is noticed
        /// after the first ten-second sleep. A full failure takes about twenty seconds before "Read
        /// Failed" appears.
        /// </summary>
        public void ReadAllConfig()
        {
            try
            {
                if (IsRunning)
                {
                    IsAllReading = true;
                    this.btnRead.Dispatcher.Invoke(new Action(() =>
                    {
                        this.btnRead.IsEnabled = false;
                    }));
                    // IsExecute opens the gate for OnReadConfig. IsAllReading, set above, is what
                    // makes the 600 reply mark the read as finished.
                    IsExecute = true;
                    IsExecuteSucceed = false;
                    Task task = new Task(() =>
                    {
                        try
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                if (IsExecuteSucceed)
                                {
                                    break;
                                }
                                labState.Dispatcher.Invoke(new Action(() =>
                                {
                                    labState.Content = "Reading the configuration, please wait!";
                                }));
                                _Config.ReadConfig();
                                Thread.Sleep(1000 * 10);
                            }
                            IsExecute = false;
                            if (!IsExecuteSucceed)
                            {
                                MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            btnRead.Dispatcher.Invoke(new Action(() =>
                            {
                                // Cleared on the UI thread together with re-enabling the button.
                                // This happens after a failure too, so the write buttons become
                                // usable again.
                                IsAllReading = false;
                                this.btnRead.IsEnabled = true;
                            }));
                            labState.Dispatcher.Invoke(new Action(() =>
                            {
                                labState.Content = "Ready";
                            }));
                        }
                        catch (Exception ex)
                        {
                            // After an exception IsExecute stays true, which blocks
                            // btnCommand_Click until a later operation resets it.
                            btnRead.Dispatcher.Invoke(new Action(() =>
                            {
                                IsAllReading = false;
                                this.btnRead.IsEnabled = true;
                            }));
                        }
                    });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Read failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reading runs the whole login chain again, so a changed login password is checked first
        /// and the IMEI and version are refreshed before the settings.
        /// </summary>
        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            if (IsAllWriting)
            {
                MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            VerifyPassword();
        }

        /// <summary>
        /// The fields are validated before anything is sent, and UpdateAllConfig copies them into
        /// CommandList. IsAllWriting must be set before MultipleWrite, because its loop runs only
        /// while that flag is true.
        /// </summary>
        private void btnMulWrite_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (IsRunning)
                {
                    if (!CheckCommand())
                    {
                        return;
                    }
                    UpdateAllConfig();
                    IsAllWriting = true;
                    this.btnMulWrite.IsEnabled = false;
                    MultipleWrite();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Toggles the log window. Closing it here nulls the field, which stops InputLog from
        /// writing to it.
        /// </summary>
        private void btnPutLog_Click(object sender, RoutedEventArgs e)
        {
            if (_SerialInputData == null)
            {
                _SerialInputData = new SerialInputData();
                _SerialInputData.Show();
            }
            else
            {
                _SerialInputData.Close();
                _SerialInputData = null;
            }
        }

        /// <summary>
        /// Reads the one command whose ID is the clicked button's Tag. The request goes out before
        /// the wait task starts. OnReadConfig handles success, and this task waits five seconds and
        /// only reports a timeout.
        /// </summary>
        private void btnReadCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsAllWriting || IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Button btn = sender as Button;
                string commandID = btn.Tag.ToString();
                IsReadingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                IsExecute = true;
                IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Reading the configuration, please wait!";
                }));
                this._Config.ReadConfig(commandID);
                Task task = new Task(() =>
                {
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed)
                        {
                            break;
                        }
                    }
                    IsExecute = false;
                    if (!IsExecuteSucceed)
                    {
                        MessageBox.Show("Read Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    // Cleared here as well, so a reply that arrives after the timeout cannot
                    // finish an operation that has already been reported as failed.
                    IsReadingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Read failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Validates and rebuilds every entry, then writes only the entry whose ID is the clicked
        /// button's Tag. OnWriteConfig reports the reply; this task only reports a timeout.
        /// </summary>
        private void btnWriteCommand(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsAllWriting || IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!CheckCommand())
                {
                    return;
                }
                Button btn = sender as Button;
                string commandID = btn.Tag.ToString();

                UpdateAllConfig();
                IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                IsExecute = true;
                IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Write the configuration, please wait!";
                }));
                Command command = null;
                foreach (Command item in CommandList)
                {
                    if (item.CommandID == commandID)
                    {
                        command = item;
                        break;
                    }
                }
                this._Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    // Waits 10 seconds by default, 20 seconds for IDs 990, 991 and 500, and 600
                    // seconds for 999. Any reply, good or bad, ends the wait early through
                    // IsExecuteSucceed or IsWritingCommand.
                    int delay = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        delay = 20;
                    }
                    else if (commandID == "999")
                    {
                        delay = 600;
                    }
                    for (int i = 0; i < delay; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed)
                        {
                            break;
                        }
                    }
                    IsExecute = false;
                    if (!IsExecuteSucceed)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends the raw text typed in the command box with an empty CommandID and IsResponse set
        /// to false, and does not wait for any reply. It is refused only while IsExecute is set.
        /// </summary>
        private void btnCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsExecute)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                Command command = new Command();
                command.CommandID = "";
                command.ModifyCommandContent(txtCommand.Text);
                command.IsResponse = false;
                this._Config.WriteConfig(command);

            }
            catch (Exception ex)
            {
                MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a tag to the chosen channel. The tag must be exactly eight characters once trimmed.
        /// The channel box's text is sent, so the first entry sends "1". For example, channel 3 and
        /// tag ABCD1234 give "*$$$$$$,144,0,3,ABCD1234#".
        /// </summary>
        private void btnAdd_147_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsAllWriting || IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (txt_147_TagID.Text.Trim().Length != 8)
                {
                    MessageBox.Show($"147 : tagid is error (8 character)", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                string commandID = "147";
                UpdateAllConfig();
                IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                IsExecute = true;
                IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Write the configuration, please wait!";
                }));
                Command command = new Command();
                // The Command carries ID 147 while its content carries 144. The reply's ID decides
                // whether OnWriteConfig ends the wait early; otherwise the 10-second timeout
                // reports a failure.
                command.CommandID = commandID;
                command.ModifyCommandContent("*$$$$$$,144,0," + cbb_147_ChannelID.SelectedValue.ToString() + "," + txt_147_TagID.Text.Trim() + "#");
                this._Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    int delay = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        delay = 20;
                    }
                    else if (commandID == "999")
                    {
                        delay = 600;
                    }
                    for (int i = 0; i < delay; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed)
                        {
                            break;
                        }
                    }
                    IsExecute = false;
                    if (!IsExecuteSucceed)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the tag on the chosen channel. Only the channel text goes into the content; for
        /// example, channel 3 gives "*$$$$$$,145,0,3#". The eight-character tag check still has to
        /// pass first.
        /// </summary>
        private void btnDelete_147_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsAllWriting || IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (txt_147_TagID.Text.Trim().Length != 8)
                {
                    MessageBox.Show($"147 : tagid is error (8 character)", "", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly);
                    return;
                }
                string commandID = "147";
                UpdateAllConfig();
                IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                IsExecute = true;
                IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Write the configuration, please wait!";
                }));
                Command command = new Command();
                command.CommandID = commandID;
                command.ModifyCommandContent("*$$$$$$,145,0," + cbb_147_ChannelID.SelectedValue.ToString() + "#");
                this._Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    int delay = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        delay = 20;
                    }
                    else if (commandID == "999")
                    {
                        delay = 600;
                    }
                    for (int i = 0; i < delay; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed)
                        {
                            break;
                        }
                    }
                    IsExecute = false;
                    if (!IsExecuteSucceed)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Clears all tags with one fixed command and does no field validation of its own. Like the
        /// other 147 buttons it waits up to 10 seconds.
        /// </summary>
        private void btnDeleteAll_147_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (IsAllWriting || IsAllReading)
                {
                    MessageBox.Show("Please wait for other tasks to complete!", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                string commandID = "147";
                UpdateAllConfig();
                IsWritingCommand = true;
                this.CanvasCommands.IsEnabled = false;
                IsExecute = true;
                IsExecuteSucceed = false;
                labState.Dispatcher.Invoke(new Action(() =>
                {
                    labState.Content = "Write the configuration, please wait!";
                }));
                Command command = new Command();
                command.CommandID = commandID;
                command.ModifyCommandContent("*$$$$$$,146,1#");
                this._Config.WriteConfig(command);
                Task task = new Task(() =>
                {
                    int delay = 10;
                    if (commandID == "990" || commandID == "991" || commandID == "500")
                    {
                        delay = 20;
                    }
                    else if (commandID == "999")
                    {
                        delay = 600;
                    }
                    for (int i = 0; i < delay; i++)
                    {
                        Thread.Sleep(1000);
                        if (IsExecuteSucceed)
                        {
                            break;
                        }
                    }
                    IsExecute = false;
                    if (!IsExecuteSucceed)
                    {
                        MessageBox.Show("Write Failed", "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.CanvasCommands.IsEnabled = true;
                        }));
                        labState.Dispatcher.Invoke(new Action(() =>
                        {
                            labState.Content = "Ready";
                        }));
                    }
                    IsWritingCommand = false;
                });
                task.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Write failure", "Message", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Yes closes the port and ends the whole process with exit code 0, which also ends any
            // background task still waiting. No cancels the close.
            var result = MessageBox.Show("Do you want to exit?", "Message", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                Stop();
                e.Cancel = false;
                Environment.Exit(0);
            }
            if (result == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Runs on the UI thread through the delegate. When the log holds more than 1000 blocks it
        /// is cleared and a marker line is written. Text is still added while the log is paused;
        /// only the scrolling to the end stops.
        /// </summary>
        private void InputLog(String str)
        {
            if (_SerialInputData != null)
            {
                if (_SerialInputData.rtxtCOM.Document.Blocks.Count > 1000)
                {
                    _SerialInputData.rtxtCOM.Document.Blocks.Clear();
                    _SerialInputData.rtxtCOM.AppendText("\n ********************* \n Clear Input Data \n ********************* \n ");
                }
                _SerialInputData.rtxtCOM.AppendText(str);
                if (!_SerialInputData.IsPause)
                {
                    _SerialInputData.rtxtCOM.ScrollToEnd();
                }
            }
        }

        /// <summary>
        /// Saves the given text to a file the user picks. The default name uses the current time in
        /// yyyyMMdd_HHmmss form, and each "\n" is written as the platform's newline. A cancelled
        /// dialog writes nothing, and errors are only logged, with their stack trace and message.
        /// </summary>
        public void SaveData(string data)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog svd = new SaveFileDialog();
                svd.Title = "Save File";
                svd.Filter = "File（.txt）|*.txt|All File|*.*";
                svd.FileName = "Log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";
                if (svd.ShowDialog() == true)
                {
                    StreamWriter sw1 = new StreamWriter(svd.FileName);
                    lock (this)
                    {
                        sw1.Write(data.Replace("\n", Environment.NewLine));
                    }
                    sw1.Close();
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, MethodInfo.GetCurrentMethod().DeclaringType, ex.StackTrace + ex.Message);
            }
        }
    }
}
