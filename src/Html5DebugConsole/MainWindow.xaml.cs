/*
 * Window that starts a WebSocket trace listener when it loads and sends button and text events to
 * it through Debug.WriteLine.
 */
namespace Html5DebugConsole
{
    using System.Diagnostics;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    
    
     
    public partial class MainWindow : System.Windows.Window 
    {
        WebSocketTraceListener listener = null;

        public MainWindow() { 
            this.InitializeComponent(); 
        }    
       
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            listener = new WebSocketTraceListener();
            // IPAddress.Parse throws if the ListenAddress setting is missing or malformed, and
            // this happens before Initialize's own try block runs.
            listener.Initialize(IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["ListenAddress"]), 81);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Because this file does not define DEBUG, these calls are compiled only in builds
            // that define it.
            Debug.WriteLine("Text: " + TextSample.Text);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Debug.WriteLine("Button click: " + (sender as Button).Content.ToString());
        }
    }
}
