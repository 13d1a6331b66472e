/*
 * Test harness that joins the tool's serial code to a simulated device across a socat
 * pseudo-terminal pair. The constructor starts socat and waits for both link files. It then opens
 * the device end and wires the received text into the RD06 parser and a buffer before opening the
 * tool end. Listener callbacks record results in locked lists, since they arrive on the port's
 * receive thread. Expect and Answer poll through WaitFor until the other side catches up, and
 * Dispose closes both ends and stops socat.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using RD06.Configure.Config;
using RD06.Configure.Model;
using WXJ.SerialPort;

namespace RD06.Configure.Tests
{
    /// <summary>
    /// The tool's side joined as MainWindow joins it (SerialPortServer, its OnRevData handed to
    /// RD06.Analysis, a recording listener), and the device played on the other end of a socat
    /// pseudo-terminal pair.
    /// </summary>
    public sealed class DeviceLink : IConfigListener, IDisposable
    {
        private const int Deadline = 5000;
        private readonly Process _Socat;
        private readonly System.IO.Ports.SerialPort _Device;
        private readonly StringBuilder _Received = new StringBuilder();
        private readonly StringBuilder _Sent = new StringBuilder();
        public readonly SerialPortServer Port;
        public readonly RD06.Configure.Config.Protocol.RD06 Config;
        public readonly List<string> Reads = new List<string>();
        public readonly List<string> ReadContents = new List<string>();
        public readonly List<(string ID, bool Status)> Writes = new List<(string, bool)>();
        public readonly List<string> Closed = new List<string>();

        public DeviceLink()
        {
            // A fresh GUID keeps tests from sharing link paths; socat creates the -tool and
            // -device links from this base.
            string link = Path.Combine(Path.GetTempPath(), "rd06-" + Guid.NewGuid().ToString("N"));
            _Socat = Process.Start(new ProcessStartInfo("socat",
                $"pty,raw,echo=0,link={link}-tool pty,raw,echo=0,link={link}-device") { UseShellExecute = false });
            // socat is a separate process, so the links may not exist yet when Start returns.
            WaitFor(() => File.Exists(link + "-tool") && File.Exists(link + "-device"));
            _Device = new System.IO.Ports.SerialPort(link + "-device", 9600);
            _Device.Open();
            Port = new SerialPortServer(link + "-tool", 9600);
            Port.OnRevData += data =>
            {
                // Config is assigned after this handler is attached but before Port.Run, so no
                // data reaches it while it is null.
                Config.Analysis(data);
                lock (_Received) { _Received.Append(data); }
            };
            Port.OnClosed += message => { lock (Closed) { Closed.Add(message); } };
            Config = new RD06.Configure.Config.Protocol.RD06(Port, this);
            Port.Run();
        }

        public void OnReadConfig(string commandID, Command command)
        {
            lock (Reads)
            {
                Reads.Add(commandID);
                // command is null when the request could not be sent, so a null entry is recorded.
                ReadContents.Add(command?.CommandContent);
            }
        }

        public void OnWriteConfig(string commandID, bool status, string data)
        {
            lock (Writes) { Writes.Add((commandID, status)); }
        }

        /// <summary>
        /// Waits until the device end has read the text, and returns all it has read.
        /// </summary>
        public string Expect(string text)
        {
            WaitFor(() =>
            {
                // _Sent keeps growing across calls, so the return holds everything the device end
                // has read so far, not just this text.
                _Sent.Append(_Device.ReadExisting());
                return _Sent.ToString().Contains(text);
            });
            return _Sent.ToString();
        }

        /// <summary>
        /// Sends a reply as the device, and waits until the tool has handed it to Analysis.
        /// </summary>
        public void Answer(string reply)
        {
            int before;
            // The wait goes by length, not content: it ends once the received buffer has grown by
            // the reply's length since this point.
            lock (_Received) { before = _Received.Length; }
            _Device.Write(reply);
            WaitFor(() => { lock (_Received) { return _Received.Length >= before + reply.Length; } });
        }

        public static void WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > Deadline)
                {
                    throw new TimeoutException("nothing came before the deadline");
                }
                // Polls every 20 ms and gives up after Deadline milliseconds.
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Port.Dispose("");
            _Device.Close();
            _Socat.Kill();
            _Socat.WaitForExit();
        }
    }
}
