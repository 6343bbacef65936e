/*
 * Public hook that recomputes this panning layer's wrapping rectangles; the background control
 * calls it once a transition completes.
 */
using System.Windows;

namespace Microsoft.Phone.Controls.Primitives
{
    public class UpdatingPanningLayer : PanningBackgroundLayer
    {
        public void RefreshEdges()
        {
            this.UpdateWrappingRectangles();
        }

    }
}
