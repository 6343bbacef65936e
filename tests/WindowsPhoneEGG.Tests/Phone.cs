/*
 * Redirects Console.In and Console.Out to two blocking queues and runs the emulator's Main on a
 * worker task, so tests feed input lines with Touch and read output lines with Expect. Console
 * redirection affects the whole process, which is why the assembly attribute turns off parallel
 * tests and why each Phone must be disposed before the next is created. Dispose ends the input,
 * waits for Main to return and restores the saved console streams.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindowsPhoneEGG.Tests
{
    /// <summary>
    /// Starts the app as the stand-in phone does, touches it through its input and reads its
    /// screen.
    /// </summary>
    internal sealed class Phone : IDisposable
    {
        private readonly BlockingCollection<String> _touches = new BlockingCollection<String>();
        private readonly BlockingCollection<String> _screen = new BlockingCollection<String>();
        /// <summary>
        /// The console streams in place before redirection, restored in Dispose.
        /// </summary>
        private readonly TextReader _in = Console.In;
        private readonly TextWriter _out = Console.Out;
        private readonly Task _app;

        public Phone()
        {
            this.Seen = new List<String>();
            Console.SetIn(new Touches(this._touches));
            Console.SetOut(new Screen(this._screen));
            // Main starts only after both redirections, so its first read and write already use
            // the queues.
            this._app = Task.Run(() => Microsoft.Phone.Emulator.Main(new String[0]));
        }

        /// <summary>
        /// Every line that the screen has shown so far.
        /// </summary>
        public List<String> Seen { get; private set; }

        /// <summary>
        /// Each string becomes one input line, queued in argument order.
        /// </summary>
        public void Touch(params String[] touches)
        {
            foreach (String touch in touches)
            {
                this._touches.Add(touch);
            }
        }

        public String Expect(String line)
        {
            return this.Expect(shown => shown == line);
        }

        /// <summary>
        /// Reads the screen up to the first line that matches.
        /// </summary>
        public String Expect(Predicate<String> match)
        {
            String shown;
            // The 15 second limit applies to each line, not to the whole call; lines read before
            // the match are consumed and kept in Seen, so a later Expect cannot match them.
            while (this._screen.TryTake(out shown, TimeSpan.FromSeconds(15)))
            {
                this.Seen.Add(shown);
                if (match(shown))
                {
                    return shown;
                }
            }
            throw new XunitException("not shown; the screen showed:\n" + String.Join("\n", this.Seen));
        }

        public void Dispose()
        {
            this._touches.CompleteAdding();
            // Blocks until Main returns, which relies on Main ending once ReadLine gives null.
            this._app.Wait();
            Console.SetIn(this._in);
            Console.SetOut(this._out);
        }

        private sealed class Touches : TextReader
        {
            private readonly BlockingCollection<String> _lines;

            public Touches(BlockingCollection<String> lines)
            {
                this._lines = lines;
            }

            public override String ReadLine()
            {
                String line;
                // TryTake with an infinite timeout returns false only once CompleteAdding has been
                // called and the queue is empty, and the resulting null tells the reader that
                // input has ended.
                return this._lines.TryTake(out line, Timeout.Infinite) ? line : null;
            }
        }

        private sealed class Screen : TextWriter
        {
            private readonly BlockingCollection<String> _lines;

            public Screen(BlockingCollection<String> lines)
            {
                this._lines = lines;
            }

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            /// <summary>
            /// Only whole lines passed to WriteLine(String) reach the queue; text written through
            /// TextWriter's other overloads ends at its base Write(Char), which discards it.
            /// </summary>
            public override void WriteLine(String value)
            {
                this._lines.Add(value);
            }
        }
    }
}
