#pragma warning disable 1591

namespace WindowsPhoneEGG {
    
    
    public partial class MainPage {
        
        internal Microsoft.Phone.Controls.DynamicPanorama mainPanorama;
        
        internal System.Windows.Controls.Grid ContentPanel;
        
        internal System.Windows.Controls.TextBox txtRemoteHost;
        
        internal System.Windows.Controls.TextBox txtRemotePort;
        
        internal System.Windows.Controls.Button btnGetQuote;
        
        internal Microsoft.Phone.Controls.PanoramaItem queueCounter;
        
        private bool _contentLoaded;
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/WindowsPhoneEGG;component/MainPage.xaml", System.UriKind.Relative));
            this.mainPanorama = ((Microsoft.Phone.Controls.DynamicPanorama)(this.FindName("mainPanorama")));
            this.ContentPanel = ((System.Windows.Controls.Grid)(this.FindName("ContentPanel")));
            this.txtRemoteHost = ((System.Windows.Controls.TextBox)(this.FindName("txtRemoteHost")));
            this.txtRemotePort = ((System.Windows.Controls.TextBox)(this.FindName("txtRemotePort")));
            this.btnGetQuote = ((System.Windows.Controls.Button)(this.FindName("btnGetQuote")));
            this.queueCounter = ((Microsoft.Phone.Controls.PanoramaItem)(this.FindName("queueCounter")));
        }
    }
}

#pragma warning restore 1591
