using System;
using System.Linq;
using System.Threading.Tasks;
using Evsanix.DataCapture.Core.Area;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Common;
using Evsanix.DataCapture.Core.Common.Geometry;
using Evsanix.DataCapture.Core.Data;
using Evsanix.DataCapture.Core.UI;
using Evsanix.DataCapture.Core.UI.Style;
using Evsanix.DataCapture.Core.UI.Viewfinder;
using Evsanix.DataCapture.Text.Capture;
using Evsanix.DataCapture.Text.Feedback;
using Evsanix.DataCapture.Text.UI;
using Xunit;
using JavaText = Com.Evsanix.Datacapture.Text;

namespace MobiHybrid.Tests
{
    public class TextCaptureBindingTests
    {
        sealed class Listener : Java.Lang.Object, ITextCaptureListener
        {
            public void OnObservationStarted(TextCapture textCapture)
            {
            }

            public void OnObservationStopped(TextCapture textCapture)
            {
            }

            public void OnTextCaptured(TextCapture textCapture, TextCaptureSession session, IFrameData frameData)
            {
            }
        }

        static readonly FloatWithUnit Half = new FloatWithUnit(0.5f, MeasureUnit.Fraction);

        static T JavaSide<T>(Java.Lang.Object peer) => (T)Java.Interop.JavaVM.Deref(peer.Handle);

        [Fact]
        public void SettingsFromJsonKeepPropertiesFilterLocationAndDirection()
        {
            var settings = TextCaptureSettings.FromJson("{ \"regex\": \"[A-Z]{3}\\\\d\", \"characterWhitelist\": \"AB1\" }");
            var java = JavaSide<JavaText.Capture.TextCaptureSettings>(settings);
            Assert.Equal(@"[A-Z]{3}\d", java.Regex);
            settings.UpdateFromJson("{ \"regex\": \"[0-9]+\" }");
            Assert.Equal(("[0-9]+", "AB1"), (java.Regex, java.CharacterWhitelist));
            Assert.Throws<ArgumentException>(() => TextCaptureSettings.FromJson("{ regex"));

            settings.SetProperty("lines", 2);
            Assert.Equal("2", settings.GetProperty("lines").ToString());
            Assert.Equal(2, settings.GetProperty<int>("lines"));
            Assert.True(settings.TryGetProperty("lines", out int lines) && lines == 2);
            Assert.Null(settings.GetProperty("unknown"));
            Assert.Throws<ArgumentException>(() => settings.GetProperty<int>("unknown"));
            Assert.False(settings.TryGetProperty("unknown", out int _));

            var selection = RectangularLocationSelection.Create(new SizeWithUnit(Half, Half));
            settings.DuplicateFilter = TimeSpan.FromSeconds(1.5);
            settings.LocationSelection = selection;
            settings.RecognitionDirection = Direction.RightToLeft;
            Assert.Equal(TimeSpan.FromSeconds(1.5), settings.DuplicateFilter);
            Assert.Same(selection, settings.LocationSelection);
            Assert.Same(Direction.RightToLeft, settings.RecognitionDirection);
        }

        [Fact(Timeout = 5000)]
        public async Task CaptureOnAContextAppliesSettingsAndKeepsListenersFeedbackAndPoint()
        {
            var context = DataCaptureContext.ForLicenseKey("");
            var capture = TextCapture.Create(context, TextCaptureSettings.FromJson("{ \"regex\": \"A\" }"));
            var java = JavaSide<JavaText.Capture.TextCapture>(capture);
            Assert.Same(context, capture.Context);
            capture.Enabled = false;
            Assert.False(capture.Enabled || java.isEnabled());
            await capture.ApplySettingsAsync(TextCaptureSettings.FromJson("{ \"regex\": \"B\" }"));
            Assert.Equal("B", java.Settings.Regex);

            var listener = new Listener();
            capture.AddListener(listener);
            Assert.Same(listener, Assert.Single(java.Listeners));
            capture.RemoveListener(listener);
            Assert.Empty(java.Listeners);

            var feedback = TextCaptureFeedback.DefaultFeedback;
            var point = new PointWithUnit(Half, Half);
            capture.Feedback = feedback;
            capture.PointOfInterest = point;
            Assert.Same(feedback, capture.Feedback);
            Assert.Same(point, capture.PointOfInterest);
        }

        [Fact]
        public void OverlayOnAViewKeepsItsStyleAndSessionsGiveTheirTexts()
        {
            var context = DataCaptureContext.ForLicenseKey("");
            var capture = TextCapture.Create(context, TextCaptureSettings.FromJson("{}"));
            var view = DataCaptureView.Create(new Android.Content.Context(), context);
            var overlay = TextCaptureOverlay.Create(capture, view);
            Assert.Same(view, JavaSide<JavaText.Ui.TextCaptureOverlay>(overlay).View);
            var brush = new Brush(1, 2, 3f);
            var viewfinder = SpotlightViewfinder.Create();
            overlay.Brush = brush;
            overlay.ShouldShowScanAreaGuides = true;
            overlay.Viewfinder = viewfinder;
            Assert.Same(brush, overlay.Brush);
            Assert.True(overlay.ShouldShowScanAreaGuides);
            Assert.Same(viewfinder, overlay.Viewfinder);

            var session = Java.Lang.Object.GetObject<TextCaptureSession>(Java.Interop.JavaVM.NewRef(
                new JavaText.Capture.TextCaptureSession("ABC123", "XYZ")), Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Assert.Equal(new[] { "ABC123", "XYZ" }, session.NewlyCapturedTexts.Select(t => t.Value));
        }
    }
}
