// Stands in for the Windows Phone that starts the app: reads the app's manifest, creates its
// Application, navigates the frame to the default page and runs the UI queue. Its screen is
// standard output (each value that a named element's property takes, and each message box); each
// line of standard input is a touch: "<name> <text>" types the text into that TextBox ("<name>"
// alone empties it), "<name>" taps that Button. Not the phone's own implementation.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone
{
    public static class Emulator
    {
        public static void Main(String[] args)
        {
            Deployment.Current = new Deployment();
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            Assembly app = typeof(Emulator).Assembly;
            XElement manifest = Xaml.Read(app, "Properties/WMAppManifest.xml");
            Application application = (Application)Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            PhoneApplicationFrame frame = (PhoneApplicationFrame)application.RootVisual;
            frame.Navigate(new Uri("/" + (String)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage"), UriKind.Relative));
            frame.UpdateLayout();

            TextReader touches = Console.In;
            Thread input = new Thread(() =>
                {
                    for (String line = touches.ReadLine(); line != null; line = touches.ReadLine())
                    {
                        String touch = line;
                        dispatcher.BeginInvoke(() => Emulator.Touch((FrameworkElement)frame.Content, touch));
                    }
                    dispatcher.Stop();
                });
            input.IsBackground = true;
            input.Start();
            dispatcher.Run();
        }

        private static void Touch(FrameworkElement page, String line)
        {
            Int32 space = line.IndexOf(' ');
            Object element = page.FindName(space < 0 ? line : line.Substring(0, space));
            if (element is TextBox)
            {
                ((TextBox)element).Text = space < 0 ? "" : line.Substring(space + 1);
            }
            else if (element is Button)
            {
                ((Button)element).Tap();
            }
        }
    }
}
