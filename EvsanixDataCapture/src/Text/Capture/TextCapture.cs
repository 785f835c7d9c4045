/*
 * Wraps a Java text capture mode so .NET code can create it, configure it and read its state.
 * Every member forwards to a Java method through the shared _members table. Arguments go in a
 * stack-allocated JniArgumentValue array, and GetObject wraps each returned Java reference. The
 * public entry points check their arguments first, and the JSON ones turn Java exceptions into
 * ArgumentException; the internal methods make the raw JNI call. ApplySettingsAsync turns the Java
 * completion callback into a Task, and GC.KeepAlive holds each managed argument until its Java
 * call has returned.
 */
using System;
using System.Threading.Tasks;

using Android.Runtime;
using Java.Interop;
using Evsanix.DataCapture.Core;
using Evsanix.DataCapture.Core.Additions;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Common.Geometry;
using Evsanix.DataCapture.Core.Source;
using Evsanix.DataCapture.Text.Feedback;

namespace Evsanix.DataCapture.Text.Capture
{
    [Register("com/evsanix/datacapture/text/capture/TextCapture", DoNotGenerateAcw = true)]
    public sealed class TextCapture : Java.Lang.Object, IDataCaptureMode
    {
        /// <summary>
        /// Only settings is checked with RequireNotNull before the Java factory is called.
        /// </summary>
        public static TextCapture Create(DataCaptureContext context, TextCaptureSettings settings)
        {
            return CreateInternal(context, settings.RequireNotNull(nameof(settings)));
        }

        /// <summary>
        /// The returned task completes when the Java side runs the whenDone callback of
        /// applySettings, not when this call returns, and stays pending until then. The true result
        /// is not exposed, since the return type is the non-generic Task.
        /// </summary>
        public Task ApplySettingsAsync(TextCaptureSettings settings)
        {
            var tcs = new TaskCompletionSource<bool>();
            ApplySettingsInternal(settings, new Core.Additions.Runnable(() => tcs.SetResult(true)));
            return tcs.Task;
        }

        /// <summary>
        /// Both arguments are checked first, so a null gives ArgumentNullException from
        /// RequireNotNull. Only Java exceptions from the Java fromJson call are rethrown as
        /// ArgumentException, keeping the Java message and the original as the inner exception.
        /// </summary>
        public static TextCapture FromJson(DataCaptureContext context, string jsonData)
        {
            try
            {
                return FromJsonInternal(context.RequireNotNull(nameof(context)), jsonData.RequireNotNull(nameof(jsonData)));
            }
            catch (Java.Lang.Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }
        
        /// <summary>
        /// Same translation as FromJson: a Java exception from updateFromJson becomes an
        /// ArgumentException with the original kept as the inner exception.
        /// </summary>
        public void UpdateFromJson(string jsonData)
        {
            try
            {
                UpdateFromJsonInternal(jsonData.RequireNotNull(nameof(jsonData)));
            }
            catch (Java.Lang.Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }

        /// <summary>
        /// Binds this wrapper to its Java class. Every property and method below resolves its Java
        /// method through this table by a "name.signature" key.
        /// </summary>
        private static readonly JniPeerMembers _members =
            new XAPeerMembers("com/evsanix/datacapture/text/capture/TextCapture", typeof(TextCapture));

        /// <summary>
        /// Handle of the Java class reference, for code that needs the raw class.
        /// </summary>
        internal static IntPtr class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        /// <summary>
        /// ThresholdClass and ThresholdType tell the Android runtime which Java class and managed
        /// type this wrapper binds.
        /// </summary>
        protected override IntPtr ThresholdClass
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected override Type ThresholdType
        {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Used to wrap an existing Java object; transfer decides whether this wrapper takes over
        /// the given reference.
        /// </summary>
        internal TextCapture(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public unsafe DataCaptureContext Context
        {
            [Register("getDataCaptureContext", "()Lcom/evsanix/datacapture/core/capture/DataCaptureContext;", "")]
            get
            {
                // A nonvirtual call invokes exactly the Java getDataCaptureContext.
                // TransferLocalRef lets GetObject take over and release the returned local
                // reference.
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getDataCaptureContext.()Lcom/evsanix/datacapture/core/capture/DataCaptureContext;", this, null);
                return GetObject<DataCaptureContext>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        public unsafe bool Enabled
        {
            [Register("isEnabled", "()Z", "")]
            get
            {
                return _members.InstanceMethods.InvokeNonvirtualBooleanMethod("isEnabled.()Z", this, null);
            }
            [Register("setEnabled", "(Z)V", "")]
            set
            {
                // The single boolean argument is packed on the stack, so the call allocates
                // nothing on the managed heap.
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(value);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod("setEnabled.(Z)V", this, args);
            }
        }

        public unsafe TextCaptureFeedback Feedback
        {
            [Register("getFeedback", "()Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;", "")]
            get
            {
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getFeedback.()Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;", this, null);
                return GetObject<TextCaptureFeedback>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            [Register("setFeedback", "(Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;)V", "")]
            set
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                // A null feedback is passed to Java as a null reference (IntPtr.Zero).
                args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                    "setFeedback.(Lcom/evsanix/datacapture/text/feedback/TextCaptureFeedback;)V", this, args);
                // Keeps the managed wrapper alive until setFeedback has returned, so its Java
                // handle cannot be released while the call still uses it.
                GC.KeepAlive(value);
            }
        }

        public unsafe PointWithUnit PointOfInterest
        {
            [Register("getPointOfInterest", "()Lcom/evsanix/datacapture/core/common/geometry/PointWithUnit;", "")]
            get
            {
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getPointOfInterest.()Lcom/evsanix/datacapture/core/common/geometry/PointWithUnit;", this, null);
                return GetObject<PointWithUnit>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            [Register("setPointOfInterest", "(Lcom/evsanix/datacapture/core/common/geometry/PointWithUnit;)V", "")]
            set
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                    "setPointOfInterest.(Lcom/evsanix/datacapture/core/common/geometry/PointWithUnit;)V", this, args);
                GC.KeepAlive(value);
            }
        }

        /// <summary>
        /// Static: each read makes a new call to the Java createRecommendedCameraSettings and wraps
        /// its result.
        /// </summary>
        public static unsafe CameraSettings RecommendedCameraSettings
        {
            [Register("createRecommendedCameraSettings", "()Lcom/evsanix/datacapture/core/source/CameraSettings;", "")]
            get
            {
                var result = _members.StaticMethods.InvokeObjectMethod(
                    "createRecommendedCameraSettings.()Lcom/evsanix/datacapture/core/source/CameraSettings;", null);
                return GetObject<CameraSettings>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        [Register("addListener", "(Lcom/evsanix/datacapture/text/capture/TextCaptureListener;)V", "")]
        public unsafe void AddListener(ITextCaptureListener listener)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            // The interface exposes no Handle, so the listener is cast to Java.Lang.Object. A
            // listener that is not one throws InvalidCastException.
            args[0] = new JniArgumentValue(listener == null ? IntPtr.Zero : ((Java.Lang.Object)listener).Handle);
            _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                "addListener.(Lcom/evsanix/datacapture/text/capture/TextCaptureListener;)V", this, args);
            GC.KeepAlive(listener);
        }

        /// <summary>
        /// Applies settings without a completion callback; ApplySettingsAsync uses the two-argument
        /// overload instead.
        /// </summary>
        [Register("applySettings", "(Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;)V", "")]
        internal unsafe void ApplySettingsInternal(TextCaptureSettings settings)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            args[0] = new JniArgumentValue(settings == null ? IntPtr.Zero : settings.Handle);
            _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                "applySettings.(Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;)V", this, args);
            GC.KeepAlive(settings);
        }

        [Register("applySettings", "(Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;Ljava/lang/Runnable;)V", "")]
        internal unsafe void ApplySettingsInternal(TextCaptureSettings settings, Java.Lang.IRunnable whenDone)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[2];
            args[0] = new JniArgumentValue(settings == null ? IntPtr.Zero : settings.Handle);
            // whenDone is passed the same way. Java invokes it later, and that is what completes
            // the task from ApplySettingsAsync.
            args[1] = new JniArgumentValue(whenDone == null ? IntPtr.Zero : ((Java.Lang.Object)whenDone).Handle);
            _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                "applySettings.(Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;Ljava/lang/Runnable;)V", this, args);
            GC.KeepAlive(settings);
            GC.KeepAlive(whenDone);
        }

        [Register("forDataCaptureContext", "(Lcom/evsanix/datacapture/core/capture/DataCaptureContext;Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;)Lcom/evsanix/datacapture/text/capture/TextCapture;", "")]
        internal static unsafe TextCapture CreateInternal(DataCaptureContext dataCaptureContext, TextCaptureSettings textCaptureSettings)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[2];
            // A null argument becomes IntPtr.Zero, so a null context reaches the Java factory as a
            // null reference.
            args[0] = new JniArgumentValue(dataCaptureContext == null ? IntPtr.Zero : dataCaptureContext.Handle);
            args[1] = new JniArgumentValue(textCaptureSettings == null ? IntPtr.Zero : textCaptureSettings.Handle);
            var result = _members.StaticMethods.InvokeObjectMethod(
                "forDataCaptureContext.(Lcom/evsanix/datacapture/core/capture/DataCaptureContext;Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;)Lcom/evsanix/datacapture/text/capture/TextCapture;", args);
            var capture = GetObject<TextCapture>(result.Handle, JniHandleOwnership.TransferLocalRef);
            GC.KeepAlive(dataCaptureContext);
            GC.KeepAlive(textCaptureSettings);
            return capture;
        }

        [Register("fromJson", "(Lcom/evsanix/datacapture/core/capture/DataCaptureContext;Ljava/lang/String;)Lcom/evsanix/datacapture/text/capture/TextCapture;", "")]
        internal static unsafe TextCapture FromJsonInternal(DataCaptureContext dataCaptureContext, string jsonData)
        {
            // The .NET string is copied into a Java string held as a local reference. The finally
            // block deletes it even when fromJson throws, so failed calls do not pile up local
            // references.
            IntPtr nativeJson = JNIEnv.NewString(jsonData);
            TextCapture capture;
            try
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[2];
                args[0] = new JniArgumentValue(dataCaptureContext == null ? IntPtr.Zero : dataCaptureContext.Handle);
                args[1] = new JniArgumentValue(nativeJson);
                var result = _members.StaticMethods.InvokeObjectMethod(
                    "fromJson.(Lcom/evsanix/datacapture/core/capture/DataCaptureContext;Ljava/lang/String;)Lcom/evsanix/datacapture/text/capture/TextCapture;", args);
                // capture is assigned inside try and read after finally; if the Java call throws,
                // control never reaches the return.
                capture = GetObject<TextCapture>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            finally
            {
                JNIEnv.DeleteLocalRef(nativeJson);
            }
            // Only the context needs KeepAlive, because jsonData has already been copied into
            // nativeJson.
            GC.KeepAlive(dataCaptureContext);
            return capture;
        }

        [Register("removeListener", "(Lcom/evsanix/datacapture/text/capture/TextCaptureListener;)V", "")]
        public unsafe void RemoveListener(ITextCaptureListener listener)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[1];
            // As in AddListener, the listener must be a Java.Lang.Object for the cast to succeed.
            args[0] = new JniArgumentValue(listener == null ? IntPtr.Zero : ((Java.Lang.Object)listener).Handle);
            _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                "removeListener.(Lcom/evsanix/datacapture/text/capture/TextCaptureListener;)V", this, args);
            GC.KeepAlive(listener);
        }

        [Register("updateFromJson", "(Ljava/lang/String;)V", "")]
        internal unsafe void UpdateFromJsonInternal(string jsonData)
        {
            // Same string lifetime rule as FromJsonInternal: the Java copy of jsonData is freed in
            // finally whether or not updateFromJson throws.
            IntPtr nativeJson = JNIEnv.NewString(jsonData);
            try
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(nativeJson);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod("updateFromJson.(Ljava/lang/String;)V", this, args);
            }
            finally
            {
                JNIEnv.DeleteLocalRef(nativeJson);
            }
        }
    }
}
