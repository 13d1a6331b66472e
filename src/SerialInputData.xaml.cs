/*
 * Window that shows serial text in rtxtCOM; its pause box sets the public IsPause flag, and Save
 * hands the whole document text to the main window's SaveData.
 */
using System.Windows;
using System.Windows.Documents;

namespace RD06.Configure
{
    /// <summary>
    /// Interaction logic for SerialInputData.xaml
    /// </summary>
    public partial class SerialInputData : Window
    {
        public bool IsPause = false;

        public SerialInputData()
        {
            InitializeComponent();
        }

        private void ccbPause_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate box counts as not paused.
            IsPause = ccbPause.IsChecked == true;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            TextRange log = new TextRange(rtxtCOM.Document.ContentStart, rtxtCOM.Document.ContentEnd);
            ((MainWindow)Application.Current.MainWindow).SaveData(log.Text);
        }
    }
}
