using System.Windows;
using Microsoft.Phone.Controls;

namespace WindowsPhoneEGG
{
    /// <summary>
    /// The application: its root visual is the frame that the phone navigates to the manifest's
    /// default page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.RootVisual = new PhoneApplicationFrame();
        }
    }
}
