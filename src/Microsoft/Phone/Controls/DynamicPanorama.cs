namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// A Panorama whose default template (Themes/Generic.xaml) makes its background layer an
    /// UpdatingPanningLayer holding a TransitioningBackgroundControl bound to the Background, so
    /// that each new Background cross-fades.
    /// </summary>
    public class DynamicPanorama : Panorama
    {
        public DynamicPanorama()
        {
            this.DefaultStyleKey = typeof(DynamicPanorama);
        }
    }
}
