using System;
using System.ComponentModel;

namespace RD06.Configure.Model
{
    /// <summary>
    /// A command model
    /// </summary>
    public class Command : INotifyPropertyChanged
    {
        /// <summary>
        /// Command content
        /// </summary>
        private string _CommandContent;
        /// <summary>
        /// Status
        /// {0:Waiting to send,1:Sending,2:Success,3:Failed}
        /// </summary>
        private int _Status;
        /// <summary>
        /// Status image
        /// </summary>
        private string _StatusImage;
        /// <summary>
        /// Data id
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Command id
        /// </summary>
        public string CommandID { get; set; }
        /// <summary>
        /// Command name
        /// </summary>
        public string CommandName { get; set; }
        /// <summary>
        /// Command note
        /// </summary>
        public string CommandNote { get; set; }
        /// <summary>
        /// Command content
        /// </summary>
        public string CommandContent
        {
            get { return _CommandContent; }
            set
            {
                if (value != _CommandContent)
                {
                    _CommandContent = value;
                    this.NotifyPropertyChanged("CommandContent");
                }
            }
        }
        /// <summary>
        /// Status
        /// {0:Waiting to send,1:Sending,2:Success,3:Failed}
        /// </summary>
        public int Status
        {
            get { return _Status; }
            set
            {
                if (value != _Status)
                {
                    _Status = value;
                    this.NotifyPropertyChanged("Status");
                }
            }
        }
        /// <summary>
        /// Status image
        /// </summary>
        public string StatusImage
        {
            get { return _StatusImage; }
            set
            {
                if (value != _StatusImage)
                {
                    _StatusImage = value;
                    this.NotifyPropertyChanged("StatusImage");
                }
            }
        }
        /// <summary>
        /// if command is request
        /// </summary>
        public bool IsResponse { get; set; }

        /// <summary>
        /// Construcotr
        /// </summary>
        public Command()
        {
            // New commands default to expecting a reply, so WriteConfig leaves their result to
            // AnalysisStatus.
            IsResponse = true;
            _CommandContent = "";
            _Status = 0;
            // Backslashes become forward slashes, then doubled slashes collapse. For example, base
            // "C:\App\" gives "C:/App//Resources /Waiting.gif", which becomes "C:/App/Resources
            // /Waiting.gif".
            _StatusImage = ((AppDomain.CurrentDomain.BaseDirectory + "/Resources /Waiting.gif").Replace('\\', '/').Replace("//", "/"));
        }
        /// <summary>
        /// Modify command content
        /// </summary>
        /// <param name="commandContent">command content</param>
        public void ModifyCommandContent(string commandContent)
        {
            // This writes the field directly and raises no PropertyChanged, so bound views are not
            // told of the change by this call.
            _CommandContent = commandContent;
        }
        /// <summary>
        /// Modify status
        /// </summary>
        /// <param name="status">status</param>
        public void ModifyStatus(int status)
        {
            // As with ModifyCommandContent, no notification is raised. A status outside 0–3
            // changes _Status but keeps the previous image.
            _Status = status;
            //{0:Waiting to send,1:Sending,2:Success,3:Failed}
            if (status == 0)
            {
                _StatusImage = ((AppDomain.CurrentDomain.BaseDirectory + "/Resources /Waiting.gif").Replace('\\', '/').Replace("//", "/"));
            }
            else if (status == (int)ExecuteState.Writing)
            {
                _StatusImage = ((AppDomain.CurrentDomain.BaseDirectory + "/Resources /Running.gif").Replace('\\', '/').Replace("//", "/"));
            }
            else if (status == (int)ExecuteState.WriteSucceed)
            {
                _StatusImage = ((AppDomain.CurrentDomain.BaseDirectory + "/Resources /Succeed.gif").Replace('\\', '/').Replace("//", "/"));
            }
            else if (status == (int)ExecuteState.WriteFailed)
            {
                _StatusImage = ((AppDomain.CurrentDomain.BaseDirectory + "/Resources /Error.gif").Replace('\\', '/').Replace("//", "/"));
            }
        }
        /// <summary>
        /// Property change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Send property change notifition
        /// </summary>
        /// <param name="propertyName">property name</param>
        public void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
