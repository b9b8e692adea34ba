/*
 * Mac renderer registered for every Xamarin.Forms Button. It sets border width 1 and corner radius
 * 4, and hides that border by matching it to the background unless the button's ClassId is
 * BorderedButton. It also keeps the native button unbordered with its image next to the title.
 */
using AppKit;
using ObjCRuntime;
using PointF=CoreGraphics.CGPoint;
using RectangleF=CoreGraphics.CGRect;

using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(Button), typeof(CustomButtonRenderer))]

namespace Xamarin.Forms
{
	public class CustomButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged (ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged (e);

            var element = e.NewElement;
            // A button being removed comes with no new element.
            if (element == null)
                return;
            if (element.ClassId != "BorderedButton")
            {
                element.BorderColor = element.BackgroundColor;
            }

			element.BorderWidth = 1;
			element.CornerRadius = 4;
		}

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Reapplied on every property change while the native control exists.
            if (Control != null)
            {
                var view = Control;
                view.Bordered = false;
                view.ImageHugsTitle = true;
            }
        }
    }
}
