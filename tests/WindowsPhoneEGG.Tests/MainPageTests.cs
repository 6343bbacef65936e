/*
 * Drives the app through Phone by touching fields and the button, then reads screen lines for the
 * button content, the queue header, message boxes and backgrounds. Where a test connects, a Brain
 * serves the connection and supplies lists of image addresses. Expect consumes screen lines in the
 * order they appear, so each expectation in a test must come later on the screen than the one
 * before it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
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

                // A tap with empty host text must give the host message before any port check, and
                // the button must still read Connect.
                phone.Touch("btnGetQuote");
                phone.Expect("MessageBox: Please enter a host name");
                phone.Expect("btnGetQuote.Content: Connect");

                phone.Touch("txtRemoteHost localhost", "txtRemotePort x", "btnGetQuote");
                phone.Expect("MessageBox: Please enter the remote port");
                phone.Expect("btnGetQuote.Content: Connect");

                // 70000 is numeric but above 65535, the largest TCP port, so it must fail with the
                // same message as the non-numeric "x".
                phone.Touch("txtRemotePort 70000", "btnGetQuote");
                phone.Expect("MessageBox: Please enter the remote port");
                phone.Expect("btnGetQuote.Content: Connect");
            }
        }

        [Fact]
        public void ConnectsToTheBrainAndReportsItsClose()
        {
            using (Brain brain = new Brain(0, new String[0]))
            using (Phone phone = new Phone())
            {
                // The test only knows the brain's listening port by reading Port after
                // construction, so the connection always targets the brain's live port.
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + brain.Port, "btnGetQuote");
                phone.Expect("MessageBox: You are now connected to the server !");
                phone.Expect("btnGetQuote.Content: Disconnect");
                phone.Expect("queueCounter.Header: queue (0)");

                // Disposing the brain while the app is connected must show Connection failed and
                // put the button back to Connect.
                brain.Dispose();
                phone.Expect("MessageBox: Connection failed");
                phone.Expect("btnGetQuote.Content: Connect");
            }
        }

        [Fact]
        public void PortWhereNothingListensFails()
        {
            // Starting a loopback listener on port 0 lets the system pick a free port; stopping it
            // leaves that port with nothing listening, so the connect attempt is refused.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            Int32 port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            using (Phone phone = new Phone())
            {
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + port, "btnGetQuote");
                phone.Expect("MessageBox: Connection failed");
                // Touching the host again and waiting for its echo acts as a sync point: every
                // line shown before the echo is then in Seen, so the check below covers all output
                // from the failed attempt.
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
        public void ListsSentWhileThePageIsBusyArriveWhole()
        {
            using (Brain brain = new Brain(0, new String[0]))
            using (Phone phone = new Phone())
            using (ManualResetEventSlim busy = new ManualResetEventSlim())
            {
                phone.Touch("txtRemoteHost localhost", "txtRemotePort " + brain.Port, "btnGetQuote");
                phone.Expect("queueCounter.Header: queue (0)");

                // Queuing a blocking wait stalls the UI queue, so both lists arrive while the page
                // cannot handle them; the sleep gives them time to land before the queue is
                // released.
                Deployment.Current.Dispatcher.BeginInvoke(busy.Wait);
                brain.Send(new[] { "file:///egg/a.jpg", "file:///egg/b.jpg" });
                brain.Send(new[] { "file:///egg/c.jpg" });
                Thread.Sleep(500);
                busy.Set();
                // Each list must be counted on its own and in send order, giving 2 then 1, not a
                // merged count of 3.
                phone.Expect("queueCounter.Header: queue (2)");
                phone.Expect("queueCounter.Header: queue (1)");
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
                // The second tap on the Disconnect button must return it to Connect and drop the
                // count from the queue header.
                phone.Touch("btnGetQuote");
                phone.Expect("btnGetQuote.Content: Connect");
                phone.Expect("queueCounter.Header: queue");
                // Same sync point as in PortWhereNothingListensFails, so every line from the
                // disconnect is in Seen before checking that no failure was reported.
                phone.Touch("txtRemoteHost localhost");
                phone.Expect("txtRemoteHost.Text: localhost");
                Assert.DoesNotContain("MessageBox: Connection failed", phone.Seen);
            }
        }
    }
}
