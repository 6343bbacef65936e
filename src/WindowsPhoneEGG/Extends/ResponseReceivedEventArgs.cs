/*
 * Carries the payload of a server response; SocketClient puts the list of strings it collected
 * into it.
 */
using System;

namespace WindowsPhoneEGG.Extends
{
    public class ResponseReceivedEventArgs : EventArgs
    {
        private Object _response;

        public Object response
        {
            get { return this._response; }
            set { this._response = value; }
        }
    }
}
