/*
 * Renderer for every Grid and AbsoluteLayout. It adds native click and long-click handling only to
 * elements that carry a CustomGridGesture recognizer. A click runs onTapped, and a long click runs
 * onLongPressed, on every such recognizer of the element.
 */
using System;
using System.Linq;
using Android.Content;
using EvmeZa;
using EvmeZa.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AbsoluteLayout), typeof(CustomGridGestureRenderer))]
[assembly: ExportRenderer(typeof(Grid), typeof(CustomGridGestureRenderer))]
namespace EvmeZa.Droid.Renderer
{
    public class CustomGridGestureRenderer : ViewRenderer
    {
        /// <summary>
        /// Keeps the handlers from being attached twice, and is checked before they are removed.
        /// </summary>
        private bool isEventAdded = false;

        public CustomGridGestureRenderer(Context context) : base(context)
        {
           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // The check compares exact types, so subclasses of CustomGridGesture do not count.
                if ( !isEventAdded && e.NewElement.GestureRecognizers.Any(x => x.GetType() == typeof(CustomGridGesture)))
                {
                    isEventAdded = true;
                    this.LongClick += GestureListener_LongPress;
                    this.Click += GestureRenderer_Click;
                }
            }
            else if (e.NewElement == null)
            {
                // Runs when the element is detached and takes the handlers off the native view.
                if (isEventAdded)
                {
                    this.LongClick -= GestureListener_LongPress;
                    this.Click -= GestureRenderer_Click;
                }
            }
        }


        private void GestureRenderer_Click(object sender, EventArgs e)
        {
            // The recognizers are read again at click time, so ones added after attach also run,
            // as long as the handlers were attached in the first place.
            foreach(var gesture in Element.GestureRecognizers.Where(x => x.GetType() == typeof(CustomGridGesture)))
            {
                var customStackGesture = gesture as CustomGridGesture;
                if(customStackGesture != null)
                {
                    customStackGesture.onTapped();
                }
            }
        }

        private void GestureListener_LongPress(object sender, EventArgs e)
        {
            foreach (var gesture in Element.GestureRecognizers.Where(x => x.GetType() == typeof(CustomGridGesture)))
            {
                var customStackGesture = gesture as CustomGridGesture;
                if (customStackGesture != null)
                {
                    customStackGesture.onLongPressed();
                }
            }
        }
    }
}
