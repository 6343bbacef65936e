/*
 * Rotates the panorama background through image lists pushed by a socket server. A tap on the
 * button either opens a SocketClient, or stops the timer and closes the client. Each list the
 * client delivers replaces the previous one and restarts a five-second timer that sets a random
 * image from it as the background. Status events go through the dispatcher, where they show a
 * message, relabel the button and set _connected, the flag that decides what the next tap does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;

namespace WindowsPhoneEGG
{
    public partial class MainPage : PhoneApplicationPage
    {
        private Extends.SocketClient               _client;
        /// <summary>
        /// Null until the first list arrives; recreated for each list.
        /// </summary>
        private DispatcherTimer                    _timer;
        private List<BitmapImage>                  _list;
        private List<BitmapImage>                  _newlist;
        /// <summary>
        /// Image most recently set as background, so a tick can skip showing it again.
        /// </summary>
        private BitmapImage                        _shown;
        /// <summary>
        /// Written only inside dispatched status handlers; while false, a tap tries to connect.
        /// </summary>
        private Boolean                            _connected;

        // Constructor
        public MainPage()
        {
            _list = null;
            _timer = null;
            _connected = false;
            InitializeComponent();
        }

        private void btnGetQuote_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs only while disconnected; a failed check shows its own message box
            // and then falls into the disconnect branch below.
            if (!_connected && ValidateRemoteHost() && ValidateRemotePort())
            {
                // A client from an earlier tap, still connecting or failed, is closed first.
                if (_client != null)
                    _client.Close();
                // ValidateRemotePort has already checked that this text parses to a port from 0 to
                // 65535.
                _client = new Extends.SocketClient(this.txtRemoteHost.Text.Trim(),
                    int.Parse(this.txtRemotePort.Text.Trim()));
                // ResponseReceived is raised through the dispatcher, so this handler runs on the
                // UI thread; StatusChange may come from a socket worker thread.
                _client.ResponseReceived += new Extends.ResponseReceivedEventHandler(_client_ResponseReceived);
                _client.StatusChange += new Extends.StatusChangeEventHandler(_client_StatusChange);
            }
            else
            {
                // The last image shown stays as the background after disconnecting.
                if (_timer != null)
                    _timer.Stop();
                if (_client != null)
                    _client.Close();
                _connected = false;
                Dispatcher.BeginInvoke(() =>
                    {
                        btnGetQuote.Content = "Connect";
                        queueCounter.Header = "queue";
                	});
            }
        }

        /// <summary>
        /// The list holds every string received since the last NEW message; each becomes one image.
        /// </summary>
        void _client_ResponseReceived(object sender, Extends.ResponseReceivedEventArgs e)
        {
            _newlist = new List<BitmapImage>();
            // Each string must be an absolute URI, or the Uri constructor throws.
            foreach (string str in ((List<string>)e.response))
                _newlist.Add(new BitmapImage(new Uri(str, UriKind.Absolute)));
            if (_timer != null)
                _timer.Stop();
            // The old timer is stopped before a new one is made, so only one timer changes the
            // background.
            _timer = null;
            // Counted now: the header is set later, when a newer list may have replaced this one.
            int count = _newlist.Count;
            Dispatcher.BeginInvoke(() =>
                {
                    // For example, three URLs give the header "queue (3)".
                    queueCounter.Header = "queue (" + count + ")";
            	});
            if (_list != null)
                _list.Clear();
            _list = _newlist;
            _timer = new DispatcherTimer();
            // The first image appears on the first tick, five seconds after the list arrives.
            _timer.Interval = TimeSpan.FromSeconds(5);
            _timer.Tick += (object d, EventArgs a) =>
                {
                    // An empty list, from an END with no URLs since NEW, leaves the current
                    // background unchanged.
                    if (_list.Count == 0)
                        return;
                    // With four images, Next(4) yields an index from 0 to 3.
                    BitmapImage image = _list[new Random().Next(_list.Count)];
                    // Drawing the shown image again skips the tick, so a one-image list sets the
                    // background only once.
                    if (image == _shown)
                        return;
                    _shown = image;
                    System.Diagnostics.Debug.WriteLine("REFRESH");
                    this.mainPanorama.Background = new ImageBrush();
                    // UniformToFill covers the whole panorama and keeps the image's aspect ratio,
                    // cropping what overflows.
                    this.mainPanorama.Background = new ImageBrush
                    {
                        ImageSource = image,
                        Stretch = Stretch.UniformToFill
                    };
            	};
            _timer.Start();
        }

        void _client_StatusChange(object sender, Extends.StatusChangeEventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
                {
                   // Only "CONN" events change the page; other types are ignored.
                   if (e.type.Equals("CONN"))
                   {
                       // Covers a failed connect as well as a later failed send or receive or a
                       // closed connection; the next tap then connects again.
                       if (e.isError)
                       {
                           MessageBox.Show("Connection failed");
                           btnGetQuote.Content = "Connect";
                           _connected = false;
                       }
                       else
                       {
                           MessageBox.Show("You are now connected to the server !");
                           btnGetQuote.Content = "Disconnect";
                           _connected = true;
                       }
                   }
            });
        }

        private void SetPanoramaBackground(Uri uri)
        {
            this.mainPanorama.Background = new ImageBrush
            {
                ImageSource = new BitmapImage(uri),
                Stretch = Stretch.UniformToFill
            };
        }


        private Boolean ValidateRemotePort()
        {
            int port;

            // Port must parse and lie in 0 to 65535; "70000" or "abc" is rejected.
            if (!int.TryParse(this.txtRemotePort.Text, out port) || port < 0 || 65535 < port)
            {
                MessageBox.Show("Please enter the remote port");
                return false;
            }

            return true;
        }

        private Boolean ValidateRemoteHost()
        {
            // Whitespace-only text counts as empty, in line with the Trim applied when connecting.
            if (string.IsNullOrWhiteSpace(this.txtRemoteHost.Text))
            {
                MessageBox.Show("Please enter a host name");
                return false;
            }

            return true;
        }
    }
}
