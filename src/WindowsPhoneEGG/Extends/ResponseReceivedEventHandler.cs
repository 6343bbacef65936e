using System;
using System.Linq;

namespace WindowsPhoneEGG.Extends
{
    /// <summary>
    /// @brief delegate used when we received data from
    /// the TCP server.
    /// </summary>
    public delegate void ResponseReceivedEventHandler(Object sender, ResponseReceivedEventArgs e);
}
