/*
 * Describes a connection status change: a type tag, which SocketClient always sets to "CONN", and
 * whether it reports a failure.
 */
using System;

namespace WindowsPhoneEGG.Extends
{
    public class StatusChangeEventArgs : EventArgs
    {
        private Boolean _isError;
        private String  _type;

        /// <summary>
        /// True for a failed connect, a failed send or receive, or a connection the server closed.
        /// </summary>
        public Boolean isError
        {
            get { return this._isError; }
            set { this._isError = value; }
        }

        public String type
        {
            get { return this._type; }
            set { this._type = value; }
        }
        
    }
}
