using System;
using System.Net;
using System.Net.Sockets;
using Stubs;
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

        [Fact]
        public void ConnectsToTheBrain()
        {
            using (Brain brain = new Brain(0, new String[0]))
            using (Phone phone = new Phone())
            {
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + brain.Port, "btnGetQuote");
                phone.Expect("MessageBox: You are now connected to the server !");
                phone.Expect("btnGetQuote.Content: Disconnect");
            }
        }

        [Fact]
        public void PortWhereNothingListensFails()
        {
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            Int32 port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            using (Phone phone = new Phone())
            {
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + port, "btnGetQuote");
                phone.Expect("MessageBox: Connection failed");
                phone.Touch("txtRemoteHost localhost");
                phone.Expect("txtRemoteHost.Text: localhost");
                Assert.DoesNotContain("btnGetQuote.Content: Disconnect", phone.Seen);
            }
        }

        [Fact]
        public void ListIsCountedAndOneOfItsImagesBecomesTheBackground()
        {
            String[] addresses = { "file:///egg/first.jpg", "file:///egg/second.jpg" };
            using (Brain brain = new Brain(0, addresses))
            using (Phone phone = new Phone())
            {
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + brain.Port, "btnGetQuote");
                phone.Expect("queueCounter.Header: queue (2)");
                String shown = phone.Expect(line => line.StartsWith("mainPanorama.Background: file:"));
                Assert.Contains(shown.Substring("mainPanorama.Background: ".Length), addresses);
                phone.Expect(shown.Replace("mainPanorama", "CurrentContentPresentationSite"));
            }
        }

        [Fact]
        public void TappingAgainDisconnects()
        {
            using (Brain brain = new Brain(0, new String[0]))
            using (Phone phone = new Phone())
            {
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + brain.Port, "btnGetQuote");
                phone.Expect("btnGetQuote.Content: Disconnect");
                phone.Touch("btnGetQuote");
                phone.Expect("btnGetQuote.Content: Connect");
                phone.Expect("queueCounter.Header: queue");
            }
        }
    }
}
