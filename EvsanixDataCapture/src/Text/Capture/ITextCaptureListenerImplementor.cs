/*
 * Turns Java listener callbacks into .NET events. A Java-side peer object, registered under a Java
 * class name, implements the listener interface. Each of its three callbacks wraps its arguments
 * in an EventArgs object and invokes the matching handler field, passing the stored sender. The
 * static emptiness check tells a caller when no handler is attached any more.
 */
using System;
using Android.Runtime;
using Evsanix.DataCapture.Core.Data;
using Java.Interop;

namespace Evsanix.DataCapture.Text.Capture
{
    /// <summary>
    /// Holds only the capture object passed to the observation-started callback.
    /// </summary>
    public class ObservationStartedEventArgs : System.EventArgs
    {
        private TextCapture textCapture;

        public ObservationStartedEventArgs(TextCapture textCapture)
        {
            this.textCapture = textCapture;
        }
    }

    public class ObservationStoppedEventArgs : System.EventArgs
    {
        private TextCapture textCapture;

        public ObservationStoppedEventArgs(TextCapture textCapture)
        {
            this.textCapture = textCapture;
        }
    }

    /// <summary>
    /// Keeps the three callback arguments in the same order as the Java callback gives them.
    /// </summary>
    public class TextCapturedEventArgs : System.EventArgs
    {
        private TextCapture textCapture;
        private TextCaptureSession session;
        private IFrameData frameData;

        public TextCapturedEventArgs(TextCapture textCapture, TextCaptureSession session, IFrameData frameData)
        {
            this.textCapture = textCapture;
            this.session = session;
            this.frameData = frameData;
        }
    }

    [global::Android.Runtime.Register ("mono/com/evsanix/datacapture/text/capture/TextCaptureListenerImplementor")]
    internal sealed class ITextCaptureListenerImplementor : global::Java.Lang.Object, global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener {
        object sender;

        /// <summary>
        /// The base initializer starts creating the Java instance through JNI with the no-argument
        /// constructor "()V" and takes ownership of the returned local reference.
        /// FinishCreateInstance must then run on the resulting handle to complete construction
        /// before the object is used.
        /// </summary>
        public ITextCaptureListenerImplementor (object sender) : base (global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/evsanix/datacapture/text/capture/TextCaptureListenerImplementor", "()V"), JniHandleOwnership.TransferLocalRef)
        {
            global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
            // Every event raised by this listener reports this object as its sender, not the
            // listener itself.
            this.sender = sender;
        }

        /// <summary>
        /// The handlers are plain nullable fields, not events. While a field is null, ?.Invoke
        /// skips the call and the callback is dropped without error.
        /// </summary>
        public EventHandler<ObservationStartedEventArgs>? OnObservationStartedHandler;
        public EventHandler<ObservationStoppedEventArgs>? OnObservationStoppedHandler;
        public EventHandler<TextCapturedEventArgs>? OnTextCapturedHandler;

        public void OnObservationStarted (global::Evsanix.DataCapture.Text.Capture.TextCapture textCapture)
        {
            this.OnObservationStartedHandler?.Invoke (sender, new ObservationStartedEventArgs (textCapture));
        }

        public void OnObservationStopped (global::Evsanix.DataCapture.Text.Capture.TextCapture textCapture)
        {
            this.OnObservationStoppedHandler?.Invoke (sender, new ObservationStoppedEventArgs (textCapture));
        }

        public void OnTextCaptured (global::Evsanix.DataCapture.Text.Capture.TextCapture textCapture, global::Evsanix.DataCapture.Text.Capture.TextCaptureSession session, global::Evsanix.DataCapture.Core.Data.IFrameData frameData)
        {
            this.OnTextCapturedHandler?.Invoke (sender, new TextCapturedEventArgs (textCapture, session, frameData));
        }

        /// <summary>
        /// Returns true only when all three handler fields are null. For example, once the last
        /// subscriber clears OnTextCapturedHandler while the other two are already null, this
        /// returns true.
        /// </summary>
        internal static bool __IsEmpty (ITextCaptureListenerImplementor value)
        {
            return value.OnObservationStartedHandler == null && value.OnObservationStoppedHandler == null && value.OnTextCapturedHandler == null;
        }
    }
}
