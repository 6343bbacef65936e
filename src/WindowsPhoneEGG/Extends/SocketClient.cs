using System;
using System.Diagnostics;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows;

namespace WindowsPhoneEGG.Extends
{
    /// <summary>
    /// Messages are text ending in '#', carried on CR/LF-separated lines. A single
    /// SocketAsyncEventArgs serves connect, receive and send, so only one operation is pending at a
    /// time.
    /// </summary>
    public class SocketClient
    {
        /// <summary>
        /// ## EVENT ##
        /// </summary>
        internal event ResponseReceivedEventHandler ResponseReceived;
        internal event StatusChangeEventHandler     StatusChange;

        private Socket                              _socket = null;
        private SocketAsyncEventArgs                _event = null;
        private List<String>                        _img = null;
        private byte[]                              _buffer = null;
        private String                              _message = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public SocketClient(String host, int port)
        {
            try
            {
                // A message may span several 2048-byte receives; _message carries the unfinished
                // part over to the next one.
                this._buffer = new byte[2048];
                this._img = new List<String>();
                this._event = new SocketAsyncEventArgs();
                this._event.RemoteEndPoint = new DnsEndPoint(host, port);
                this._event.Completed += new EventHandler<SocketAsyncEventArgs>(_event_Completed);

                // Only IPv4 addresses are used.
                this._socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                if (!this._socket.ConnectAsync(_event))
                    ProcessConnect(_event);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Completions arrive on a worker thread, not the UI thread. A call that completes at once
        /// raises no Completed; its caller processes it directly.
        /// </summary>
        private void _event_Completed(object sender, SocketAsyncEventArgs e)
        {
            try
            {
                switch (e.LastOperation)
                {
                    case SocketAsyncOperation.Connect:
                        ProcessConnect(e);
                        break;
                    case SocketAsyncOperation.Receive:
                        ProcessReceive(e);
                        break;
                    case SocketAsyncOperation.Send:
                        ProcessSend(e);
                        break;
                    default:
                        throw new Exception("Invalid operation completed");
                }
            }
            catch (ObjectDisposedException)
            {
                // Close ran on the UI thread while this completion was processed: nothing is left
                // to do.
            }
        }

        private void ProcessSend(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                // After each send, go back to receiving, into the receive buffer again.
                _event.SetBuffer(this._buffer, 0, this._buffer.Length);
                if (!_socket.ReceiveAsync(_event))
                    ProcessReceive(_event);

            }
            else
            {
                CloseOnError();
            }
        }

        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            String[]                        lines = null;
            String                          data = "";
            String                          reply = "";
            StatusChangeEventArgs           eR = null;
            ResponseReceivedEventArgs       evR = null;

            // 0 bytes: the server has closed the connection; receiving ends, and the else below
            // reports it.
            if (e.SocketError == SocketError.Success && e.BytesTransferred > 0)
            {
                data = Encoding.UTF8.GetString(e.Buffer, 0, e.BytesTransferred);
                // Line breaks are dropped, so a message split over several lines is joined with no
                // separator.
                lines = data.Split(new String[] { "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (String line in lines)
                {
                    if (line.Length < 1)
                        continue;

                    // A line without a trailing '#' is a partial message. Appending to a null
                    // _message works as if it were empty.
                    if (!line.Substring(line.Length - 1,1).Equals("#"))
                        _message += line;
                    else
                    {
                        _message += line.Substring(0,line.Length - 1);
                        // "HELLOEGG" gets the reply "HELLOBRAIN", "NEW" starts a fresh list, "END"
                        // publishes it, "CONNECTED" reports success, and anything else is an image
                        // address.
                        if      (_message.Equals("HELLOEGG"))        reply += "HELLOBRAIN";
                        else if (_message.Equals("NEW"))             _img.Clear();
                        else if (_message.Equals("END"))
                        {   
                            // The handler runs on the UI thread and receives a copy of _img,
                            // taken now, as this thread goes on with the next list.
                            List<String> img = new List<String>(_img);
                            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    evR = new ResponseReceivedEventArgs();
                                    evR.response = img;
                                    OnResponseReceived(evR);
                                });
                        }
                        else if (_message.Equals("CONNECTED"))
                        {
                            eR = new StatusChangeEventArgs();
                            eR.type = "CONN";
                            eR.isError = false;
                            OnStatusChange(eR);
                        }
                        else                                     _img.Add(_message);
                        _message = "";
                    }  
                }
                // Replies are sent once the whole chunk is parsed. ProcessSend then resumes
                // receiving; with no reply, receiving resumes directly.
                if (!"".Equals(reply))
                {
                    if (!Send(reply))
                        ProcessSend(_event);
                }
                else if (!_socket.ReceiveAsync(_event))
                    ProcessReceive(_event);
            }
            else
            {
                Debug.WriteLine(e.SocketError);
                CloseOnError();
            }
        }

        protected void OnResponseReceived(ResponseReceivedEventArgs e)
        {
            if (ResponseReceived != null)
                this.ResponseReceived(this, e);
        }

        protected void OnStatusChange(StatusChangeEventArgs e)
        {
            if (StatusChange != null)
                this.StatusChange(this, e);
        }

        private void ProcessConnect(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                // On success, start receiving; the server speaks first with its greeting. The
                // receive buffer is set only now, as a connect would send it.
                _event.SetBuffer(this._buffer, 0, this._buffer.Length);
                if (!_socket.ReceiveAsync(_event))
                    ProcessReceive(_event);
            }
            else
            {
                StatusChangeEventArgs eR = new StatusChangeEventArgs();
                eR.type = "CONN";
                eR.isError = true;
                OnStatusChange(eR);
            }
        }

        /// <summary>
        /// From client to server.
        /// </summary>
        public Boolean Send(String message)
        {
            // Adds the same '#' terminator the receive side expects.
            message += "#\r\n";
            byte[] buffer = Encoding.UTF8.GetBytes(message);
            _event.SetBuffer(buffer, 0, buffer.Length);
            // SendAsync returns false when it finished synchronously; in that case Completed is
            // not raised, and the caller processes the send.
            return _socket.SendAsync(_event);
        }

        /// <summary>
        /// A failed send or receive, or a connection the server closed, closes the socket and is
        /// reported like a failed connect.
        /// </summary>
        private void CloseOnError()
        {
            Close();
            StatusChangeEventArgs eR = new StatusChangeEventArgs();
            eR.type = "CONN";
            eR.isError = true;
            OnStatusChange(eR);
        }

        public void Close()
        {
            // An operation still pending completes unseen once the socket closes.
            _event.Completed -= _event_Completed;
            _socket.Close();
            _event.Dispose();
        }
    }
}
