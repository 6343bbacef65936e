/*
 * Signature for handlers of SocketClient's connection status changes.
 */
using System;

namespace WindowsPhoneEGG.Extends
{
    public delegate void StatusChangeEventHandler(Object sender, StatusChangeEventArgs e);
}
