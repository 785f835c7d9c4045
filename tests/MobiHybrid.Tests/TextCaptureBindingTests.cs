/*
 * Checks the .NET text capture binding against the Java objects behind it. JavaSide turns a peer's
 * handle into the Java-side object, so each assertion compares what the binding reports with what
 * the Java object holds. One test covers settings parsed from JSON and the property accessors; the
 * other creates a capture, turns it off, applies new settings and adds and removes a listener.
 */
using System;
using System.Threading.Tasks;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Data;
using Evsanix.DataCapture.Text.Capture;
using Xunit;
using JavaText = Com.Evsanix.Datacapture.Text;

namespace MobiHybrid.Tests
{
    public class TextCaptureBindingTests
    {
        /// <summary>
        /// The methods do nothing; only the listener object's identity is checked.
        /// </summary>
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

        /// <summary>
        /// The cast throws when the dereferenced object is not of type T.
        /// </summary>
        static T JavaSide<T>(Java.Lang.Object peer) => (T)Java.Interop.JavaVM.Deref(peer.Handle);

        [Fact]
        public void SettingsComeFromJsonAndAnUnknownPropertyIsNotFound()
        {
            // The C# text "\\\\d" becomes the JSON text "\\d", which parses to the regex \d.
            var settings = TextCaptureSettings.FromJson("{ \"regex\": \"[A-Z]{3}\\\\d\" }");
            Assert.Equal(@"[A-Z]{3}\d", JavaSide<JavaText.Capture.TextCaptureSettings>(settings).Regex);
            // Malformed JSON surfaces as ArgumentException.
            Assert.Throws<ArgumentException>(() => TextCaptureSettings.FromJson("{ regex"));

            // For an unknown name, the untyped getter returns null, the typed getter throws
            // ArgumentException and TryGetProperty returns false.
            settings.SetProperty("lines", 2);
            Assert.Equal("2", settings.GetProperty("lines").ToString());
            Assert.Equal(2, settings.GetProperty<int>("lines"));
            Assert.True(settings.TryGetProperty("lines", out int lines) && lines == 2);
            Assert.Null(settings.GetProperty("unknown"));
            Assert.Throws<ArgumentException>(() => settings.GetProperty<int>("unknown"));
            Assert.False(settings.TryGetProperty("unknown", out int _));
        }

        /// <summary>
        /// The 5000 ms timeout stops a stuck await from hanging the run.
        /// </summary>
        [Fact(Timeout = 5000)]
        public async Task CaptureOnAContextIsEnabledAppliesSettingsAndTakesListeners()
        {
            var capture = TextCapture.Create(DataCaptureContext.ForLicenseKey(""), TextCaptureSettings.FromJson("{ \"regex\": \"A\" }"));
            var java = JavaSide<JavaText.Capture.TextCapture>(capture);
            capture.Enabled = false;
            // Both the binding and the Java object must report the capture as off.
            Assert.False(capture.Enabled || java.isEnabled());
            // Awaiting the apply lets the Java settings be read afterwards.
            await capture.ApplySettingsAsync(TextCaptureSettings.FromJson("{ \"regex\": \"B\" }"));
            Assert.Equal("B", java.Settings.Regex);

            var listener = new Listener();
            capture.AddListener(listener);
            // Same checks that the Java list holds the very listener object added, not a copy.
            Assert.Same(listener, Assert.Single(java.Listeners));
            capture.RemoveListener(listener);
            Assert.Empty(java.Listeners);
        }
    }
}
