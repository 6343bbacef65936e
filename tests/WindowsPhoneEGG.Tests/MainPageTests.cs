using System;
using Xunit;

namespace WindowsPhoneEGG.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void EmptyHostAndBadPortsAreRefusedAndTheButtonStaysConnect()
        {
            using (Phone phone = new Phone())
            {
                phone.Expect("btnGetQuote.Content: Connect");
                phone.Expect("queueCounter.Header: queue");

                phone.Touch("btnGetQuote");
                phone.Expect("MessageBox: Please enter a host name");
                phone.Expect("btnGetQuote.Content: Connect");

                phone.Touch("txtRemoteHost localhost", "txtRemotePort x", "btnGetQuote");
                phone.Expect("MessageBox: Please enter the remote port");
                phone.Expect("btnGetQuote.Content: Connect");

                phone.Touch("txtRemotePort 70000", "btnGetQuote");
                phone.Expect("MessageBox: Please enter the remote port");
                phone.Expect("btnGetQuote.Content: Connect");
            }
        }
    }
}
