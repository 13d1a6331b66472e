// Working replacement for the WXJ.SerialPort library, which can't be had here. It does the real
// work on System.IO.Ports.SerialPort (a COM port, or a pseudo-terminal on Linux) and holds only
// the members that the tool calls.
using System;
using System.IO.Ports;

namespace WXJ.SerialPort
{
    /// <summary>
    /// Serial port server
    /// </summary>
    public class SerialPortServer
    {
        /// <summary>
        /// Port object
        /// </summary>
        private System.IO.Ports.SerialPort _Port;
        /// <summary>
        /// Raised by Run once the port is open
        /// </summary>
        public event Action OnRunning;
        /// <summary>
        /// Raised for each chunk of received text
        /// </summary>
        public event Action<string> OnRevData;
        /// <summary>
        /// Raised by Dispose after the port is closed, with its message
        /// </summary>
        public event Action<string> OnClosed;

        /// <summary>
        /// Constructor, 8 data bits, no parity, one stop bit
        /// </summary>
        /// <param name="portName">port name</param>
        /// <param name="baudRate">baud rate</param>
        public SerialPortServer(string portName, int baudRate)
        {
            _Port = new System.IO.Ports.SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            _Port.DataReceived += _Port_DataReceived;
        }
        /// <summary>
        /// Open the port, throws when it can't
        /// </summary>
        public void Run()
        {
            _Port.Open();
            if (OnRunning != null)
            { OnRunning(); }
        }
        /// <summary>
        /// Write the text as it is
        /// </summary>
        /// <param name="data">text</param>
        /// <returns>false when the port is not open or the write fails</returns>
        public bool Write(string data)
        {
            try
            {
                _Port.Write(data);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Close the port, then raise OnClosed
        /// </summary>
        /// <param name="message">message, "" when closed on purpose</param>
        public void Dispose(string message)
        {
            _Port.Close();
            if (OnClosed != null)
            { OnClosed(message); }
        }
        /// <summary>
        /// Hand on the received text
        /// </summary>
        private void _Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            string data = _Port.ReadExisting();
            if (data.Length > 0 && OnRevData != null)
            { OnRevData(data); }
        }
    }
}
