/*
 * Wraps the Java feedback settings for text capture. Callers get the default set or one parsed
 * from JSON, then read or replace the Success feedback. An internal managed constructor can also
 * create a new Java instance through the two-step Java.Interop creation. Every member forwards to
 * the Java class through the shared _members table.
 */
using System;

using Android.Runtime;
using Java.Interop;

namespace Evsanix.DataCapture.Text.Feedback
{
    [Register("com/evsanix/datacapture/text/feedback/TextCaptureFeedback", DoNotGenerateAcw = true)]
    public sealed class TextCaptureFeedback : Java.Lang.Object
    {
        private static readonly JniPeerMembers _members =
            new XAPeerMembers("com/evsanix/datacapture/text/feedback/TextCaptureFeedback", typeof(TextCaptureFeedback));

        internal static IntPtr class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected override Type ThresholdType
        {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Wraps an existing Java object, such as one returned through GetObject by DefaultFeedback
        /// or FromJson.
        /// </summary>
        internal TextCaptureFeedback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Starts from a zero handle without taking ownership, so the Java object can be created
        /// below.
        /// </summary>
        [Register(".ctor", "()V", "")]
        internal unsafe TextCaptureFeedback() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A nonzero handle means this wrapper is already bound to a Java object, so the
            // creation steps are skipped.
            if (Handle != IntPtr.Zero)
            {
                return;
            }

            // StartCreateInstance yields the Java reference, SetHandle binds it to this wrapper,
            // and FinishCreateInstance runs the ()V constructor. The handle must be set before the
            // finish step.
            var reference = _members.InstanceMethods.StartCreateInstance("()V", GetType(), null);
            SetHandle(reference.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("()V", this, null);
        }

        public static unsafe TextCaptureFeedback DefaultFeedback
        {
            [Register("defaultFeedback", "()Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;", "")]
            get
            {
                // Static: each read calls the Java defaultFeedback and wraps whatever instance it
                // returns.
                var result = _members.StaticMethods.InvokeObjectMethod(
                    "defaultFeedback.()Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;", null);
                return GetObject<TextCaptureFeedback>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        public unsafe Evsanix.DataCapture.Core.Common.Feedback.Feedback Success
        {
            [Register("getSuccess", "()Lcom/evsanix/datacapture/core/common/feedback/Feedback;", "")]
            get
            {
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getSuccess.()Lcom/evsanix/datacapture/core/common/feedback/Feedback;", this, null);
                return GetObject<Evsanix.DataCapture.Core.Common.Feedback.Feedback>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            [Register("setSuccess", "(Lcom/evsanix/datacapture/core/common/feedback/Feedback;)V", "")]
            set
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                // A null Feedback is sent as IntPtr.Zero, and KeepAlive below holds the wrapper
                // until setSuccess returns.
                args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                    "setSuccess.(Lcom/evsanix/datacapture/core/common/feedback/Feedback;)V", this, args);
                GC.KeepAlive(value);
            }
        }

        [Register("fromJson", "(Ljava/lang/String;)Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;", "")]
        public static unsafe TextCaptureFeedback FromJson(string jsonData)
        {
            // The JSON text is copied to a Java string whose local reference is deleted in
            // finally, after GetObject has wrapped the result. A Java exception from fromJson
            // propagates unchanged here, unlike in TextCapture.FromJson.
            IntPtr nativeJson = JNIEnv.NewString(jsonData);
            try
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(nativeJson);
                var result = _members.StaticMethods.InvokeObjectMethod(
                    "fromJson.(Ljava/lang/String;)Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;", args);
                return GetObject<TextCaptureFeedback>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                JNIEnv.DeleteLocalRef(nativeJson);
            }
        }
    }
}
