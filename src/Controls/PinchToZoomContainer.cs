/*
 * Hosts a content view whose scale and translation follow pinch and pan gestures, and maps screen
 * points back to the content's own unscaled coordinates. Pinch changes currentScale and keeps the
 * translation proportional to it; on completion it clamps the translation against ImageSize,
 * resizes Frame markers and raises ZoomFinished. Pan moves the content by per-update deltas,
 * clamped to limits built from the same offsets. InitialScale is expected after layout, since it
 * reads Content.Width and Height and sets minScale, the floor for pinching. ImageSize must be set
 * before a pinch completes, a pan runs or CalculateCrossHair is called, because each reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalmeRio.Controls
{
    public class PinchToZoomContainer : ContentView
    {
        // Both the child and this view are assumed to be the same size.
        private double currentScale = 1;
        /// <summary>
        /// Content.Scale when a pinch starts; each pinch step's growth is multiplied by it.
        /// </summary>
        private double startScale = 1;
        /// <summary>
        /// Shift from scaling about the content's centre: Width*(scale-1)/2. Subtracting it from
        /// TranslationX gives the visual left edge of the scaled content.
        /// </summary>
        private double xOffset = 0;
        private double yOffset = 0;
        private double originalImageScaleToScreenX = 1;
        private double originalImageScaleToScreenY = 1;
        public Interfaces.ImageSizeResult ImageSize { get; set; }
        /// <summary>
        /// Lowest scale a pinch may reach, set by InitialScale.
        /// </summary>
        private double minScale = 1;
        private double lastScale = 1;

        /// <summary>
        /// Raised at pinch completion with the clamped final scale.
        /// </summary>
        public event EventHandler<double> ZoomFinished;

        public PinchToZoomContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);

        }

        /// <summary>
        /// Calculate crosshair point relevant to image original pixels size.
        /// </summary>
        /// <returns></returns>
        public (double, double) CalculateCrossHair()
        {
            // Stays (0, 0) unless Content is an AbsoluteLayout.
            var result = (0D, 0D);

            if (Content is AbsoluteLayout)
            {
                // The first child is expected to be an Image; its laid-out size against ImageSize
                // gives image pixels per layout unit.
                var image = ((Image)((AbsoluteLayout)Content).Children.First());

                originalImageScaleToScreenX = ImageSize.Width / image.Width;
                originalImageScaleToScreenY = ImageSize.Height / image.Height;

                // The container centre minus the content's visual left edge, divided by
                // currentScale, is the unscaled layout x. For example, with Width 400, scale 2 and
                // TranslationX 200, xOffset is 200, so the left edge is at 0 and centre 200 maps
                // to 100.
                var crossHairX = ((Content.Width / 2) - (Content.TranslationX - xOffset)) / currentScale
                    * originalImageScaleToScreenX * ImageSize.Scale;

                var crossHairY = ((Content.Height / 2) - (Content.TranslationY - yOffset)) / currentScale
                    * originalImageScaleToScreenY * ImageSize.Scale;

                result.Item1 = crossHairX;
                result.Item2 = crossHairY;
            }

            return result;
        }

        double lastTotalX, lastTotalY; // px
        bool isPinching;

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                isPinching = true;
                startScale = Content.Scale;
                lastScale = Content.Scale;
                movedX = Content.TranslationX;
                movedY = Content.TranslationY;
            }
            if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update, so growth adds up. For example,
                // with startScale 2 and e.Scale 1.05, the scale rises by 0.1.
                currentScale += (e.Scale - 1) * startScale;
                currentScale = Math.Max(minScale, currentScale);

                // Scales the translation by the same ratio as the zoom. TranslationX -100 at scale
                // 2 going to 2.2 gives dx -10, so the result is -110, which is -100*2.2/2.
                var dx = Content.TranslationX / lastScale * (currentScale - lastScale);
                var dy = Content.TranslationY / lastScale * (currentScale - lastScale);

                Content.TranslationX += dx;
                Content.TranslationY += dy;
                Content.Scale = currentScale;
                // Stored so the next step's ratio uses this step's scale.
                lastScale = currentScale;
            }
            if (e.Status == GestureStatus.Completed)
            {
                isPinching = false;

                // The rendered image size at the final scale; it sets how far the content may
                // move.
                var screenWidthScale = ImageSize.Width * Content.Scale;
                var screenHeightScale = ImageSize.Height * Content.Scale;

                xOffset = -((Content.Width - (Content.Width * Content.Scale)) / 2);
                yOffset = -((Content.Height - (Content.Height * Content.Scale)) / 2);

                var minTranslateYSource = (Content.Height - minScale * ImageSize.Height);
                var minTranslateXSource = (Content.Width - minScale * ImageSize.Width);


                // Lower translation bound: the scaled image may slide left until its right edge
                // meets the container's right edge. The upper bound below is based on minScale
                // instead.
                var screenXOffset = (-(screenWidthScale - Content.Width)) + xOffset;
                var maxTranslateX = xOffset + minTranslateXSource;

                if (Content.TranslationX > maxTranslateX)
                {
                    Content.TranslationX = maxTranslateX;
                }

                if (Content.TranslationX < screenXOffset)
                {
                    Content.TranslationX = screenXOffset;
                }

                var screenYOffset = (-(screenHeightScale - Content.Height)) + yOffset;
                var maxTranslateY = yOffset + minTranslateYSource;

                if (Content.TranslationY < screenYOffset)
                {
                    Content.TranslationY = screenYOffset;
                }

                if (Content.TranslationY > maxTranslateY)
                {
                    Content.TranslationY = maxTranslateY;
                }

                // Runs after clamping so markers track the final scale.
                updateMarkerSize();

                ZoomFinished?.Invoke(this, currentScale);
            }
        }

        public void updateMarkerSize()
        {
            // At scales of 23 or more the markers keep their previous scale.
            if (currentScale > 0 && currentScale < 23) // limit marker size
            {
                if (Content is AbsoluteLayout)
                {
                    foreach (var v in ((AbsoluteLayout)Content).Children)
                    {
                        if (v is Frame)
                        {
                            if ((currentScale >= 0 && currentScale <= 1))
                            {
                                v.Scale = 1;
                            }
                            else
                            {
                                // Markers shrink to offset the zoom. At scale 2.5 they get
                                // 1/(2.5*0.8) = 0.5.
                                v.Scale = 1 / (currentScale * 0.8);
                            }
                        }
                    }
                }
            }
        }

        public void InitialScale(double scale)
        {

            minScale = scale;
            currentScale = scale;
            Content.Scale = scale;

            // Moves the content so that, scaled about its centre, its left and top edges sit at
            // the container origin.
            Content.TranslationX = -((Content.Width - (Content.Width * scale)) / 2);
            Content.TranslationY = -((Content.Height - (Content.Height * scale)) / 2);

            // Offsets are kept in step with the new scale so point mapping and clamping start from
            // it.
            xOffset = -((Content.Width - (Content.Width * scale)) / 2);
            yOffset = -((Content.Height - (Content.Height * scale)) / 2);

        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);
        }

        void Layout_Tapped(object sender, MR.Gestures.TapEventArgs e)
        {
        }

        double movedX, movedY;

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Panning is ignored during a pinch and while the content is below minScale.
            if (isPinching || Content.Scale < minScale) { return; }
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    lastTotalX = 0;
                    lastTotalY = 0;
                    break;

                case GestureStatus.Running:

                    // e.TotalX adds up from the gesture's start. Subtracting the previous total
                    // leaves this update's step, negated. It uses the container's own Scale, not
                    // Content.Scale.
                    var moveX = 0 - e.TotalX * Scale - lastTotalX;
                    var moveY = 0 - e.TotalY * Scale - lastTotalY;

                    var width = ImageSize.Width * Content.Scale;
                    var height = ImageSize.Height * Content.Scale;

                    var minTranslateYSource = (Content.Height - minScale * ImageSize.Height);
                    var minTranslateXSource = (Content.Width - minScale * ImageSize.Width);

                    xOffset = -((Content.Width - (Content.Width * Content.Scale)) / 2);
                    yOffset = -((Content.Height - (Content.Height * Content.Scale)) / 2);

                    var offsetX = xOffset * -1;
                    var offsetY = yOffset * -1;

                    var currentTranslateX = Content.TranslationX;


                    // The negated step is clamped between these left/right and top/bottom limits
                    // before it is applied.
                    var gLeft = currentTranslateX - (minTranslateXSource) + offsetX;    // 이미지의 Left
                    var gRight = Content.TranslationX + (minTranslateXSource) + (width - Content.Width) + offsetX;// 이미지의 right
                    var gTop = Content.TranslationY - (minTranslateYSource) + offsetY;                   // 이미지의 Top
                    var gBottom = Content.TranslationY + (minTranslateYSource) + (height - Content.Height) + offsetY;

                    if (moveX < gLeft)
                    {
                        moveX = gLeft;
                    }
                    if (moveX > gRight)
                    {
                        moveX = gRight;
                    }
                    if (moveY < gTop)
                    {
                        moveY = gTop;
                    }
                    if (moveY > gBottom)
                    {
                        moveY = gBottom;
                    }

                    // Subtracting the negated step moves the content in the finger's direction.
                    Content.TranslationX += (0 - moveX);
                    Content.TranslationY += (0 - moveY);

                    // Saves the negated running total so the next update computes only its own
                    // increment.
                    lastTotalX = 0 - e.TotalX * Scale;
                    lastTotalY = 0 - e.TotalY * Scale;

                    break;

                case GestureStatus.Completed:
                    lastTotalX = 0;
                    lastTotalY = 0;
                    break;
            }
        }

        public List<Xamarin.Forms.Frame> GetFrameFromXy(Point point)
        {
            var markerFrames = new List<Frame>();
            
            // Maps the point to unscaled layout coordinates the same way CalculateCrossHair maps
            // the centre.
            var xOnScreen = (point.X - (Content.TranslationX - xOffset)) / currentScale;
            var yOnScreen = (point.Y - (Content.TranslationY - yOffset)) / currentScale;

            if (Content is AbsoluteLayout)
            {
                var absLayout = (AbsoluteLayout)Content;

                if (absLayout.Children.Any(x => x is Frame))
                {
                    var frame = (Frame)absLayout.Children.First(x => x is Frame);
                    // The first Frame's CornerRadius is used as the half-size of every marker, so
                    // markers are treated as circles of one size.
                    var halfFrameSize = frame.CornerRadius;

                    // A Frame matches when its centre (X or Y plus half) is within half-size of
                    // the point on both axes. With half-size 10 and a mapped point of (50, 50), X
                    // must lie in 30–50.
                    markerFrames = absLayout.Children.ToList().Where(x => (x is Frame)
                    && ((x.X + halfFrameSize >= (xOnScreen - halfFrameSize)) && (x.X + halfFrameSize <= (xOnScreen + halfFrameSize)) && (x.Y + halfFrameSize >= yOnScreen - halfFrameSize) && (x.Y + halfFrameSize <= yOnScreen + halfFrameSize))).Cast<Frame>().ToList();
                }
            }
            // Empty when Content is not an AbsoluteLayout, has no Frames, or none is within reach.
            return markerFrames;
        }
    }
}
