/*
 * Wraps the Java overlay that ties a TextCapture mode to a data capture view. Create builds one
 * through a static Java factory from a TextCapture and a DataCaptureView. Each instance then
 * exposes the brush, whether scan area guides are shown, and the viewfinder. Each of these is a
 * getter and setter that call the Java methods of the same names through the shared _members
 * table. DefaultBrush is a static read that needs no overlay.
 */
using System;

using Android.Runtime;
using Java.Interop;
using Evsanix.DataCapture.Core.UI;
using Evsanix.DataCapture.Core.UI.Overlay;
using Evsanix.DataCapture.Core.UI.Style;
using Evsanix.DataCapture.Core.UI.Viewfinder;
using Evsanix.DataCapture.Text.Capture;

namespace Evsanix.DataCapture.Text.UI
{
    [Register("com/evsanix/datacapture/text/ui/TextCaptureOverlay", DoNotGenerateAcw = true)]
    public sealed class TextCaptureOverlay : Java.Lang.Object, IDataCaptureOverlay
    {
        /// <summary>
        /// Method table for the Java overlay class; the static and instance calls below resolve
        /// their Java methods through it by "name.signature".
        /// </summary>
        private static readonly JniPeerMembers _members =
            new XAPeerMembers("com/evsanix/datacapture/text/ui/TextCaptureOverlay", typeof(TextCaptureOverlay));

        internal static IntPtr class_ref
        {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        /// <summary>
        /// Tells the Android runtime which Java class and managed type this wrapper binds.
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
        /// The only constructor wraps an existing Java object; new overlays come from Create.
        /// </summary>
        internal TextCaptureOverlay(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public unsafe Brush Brush
        {
            [Register("getBrush", "()Lcom/evsanix/datacapture/core/ui/style/Brush;", "")]
            get
            {
                // Each read asks Java for the current brush and wraps the returned local
                // reference.
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getBrush.()Lcom/evsanix/datacapture/core/ui/style/Brush;", this, null);
                return GetObject<Brush>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            [Register("setBrush", "(Lcom/evsanix/datacapture/core/ui/style/Brush;)V", "")]
            set
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                // A null brush goes to Java as IntPtr.Zero, and the wrapper is kept alive until
                // setBrush returns.
                args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : value.Handle);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                    "setBrush.(Lcom/evsanix/datacapture/core/ui/style/Brush;)V", this, args);
                GC.KeepAlive(value);
            }
        }

        /// <summary>
        /// Static: each read calls the Java defaultBrush and does not depend on any overlay
        /// instance.
        /// </summary>
        public static unsafe Brush DefaultBrush
        {
            [Register("defaultBrush", "()Lcom/evsanix/datacapture/core/ui/style/Brush;", "")]
            get
            {
                var result = _members.StaticMethods.InvokeObjectMethod(
                    "defaultBrush.()Lcom/evsanix/datacapture/core/ui/style/Brush;", null);
                return GetObject<Brush>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        public unsafe bool ShouldShowScanAreaGuides
        {
            [Register("getShouldShowScanAreaGuides", "()Z", "")]
            get
            {
                return _members.InstanceMethods.InvokeNonvirtualBooleanMethod("getShouldShowScanAreaGuides.()Z", this, null);
            }
            [Register("setShouldShowScanAreaGuides", "(Z)V", "")]
            set
            {
                // The boolean is packed into a one-element stack array, matching the (Z)V
                // signature.
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                args[0] = new JniArgumentValue(value);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod("setShouldShowScanAreaGuides.(Z)V", this, args);
            }
        }

        public unsafe IViewfinder Viewfinder
        {
            [Register("getViewfinder", "()Lcom/evsanix/datacapture/core/ui/viewfinder/Viewfinder;", "")]
            get
            {
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getViewfinder.()Lcom/evsanix/datacapture/core/ui/viewfinder/Viewfinder;", this, null);
                // GetObject<IViewfinder> wraps whichever Java viewfinder object is returned behind
                // the interface.
                return GetObject<IViewfinder>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
            [Register("setViewfinder", "(Lcom/evsanix/datacapture/core/ui/viewfinder/Viewfinder;)V", "")]
            set
            {
                JniArgumentValue* args = stackalloc JniArgumentValue[1];
                // IViewfinder has no Handle of its own, so the value is cast to Java.Lang.Object.
                // A viewfinder that is not one throws InvalidCastException.
                args[0] = new JniArgumentValue(value == null ? IntPtr.Zero : ((Java.Lang.Object)value).Handle);
                _members.InstanceMethods.InvokeNonvirtualVoidMethod(
                    "setViewfinder.(Lcom/evsanix/datacapture/core/ui/viewfinder/Viewfinder;)V", this, args);
                GC.KeepAlive(value);
            }
        }

        [Register("newInstance", "(Lcom/evsanix/datacapture/text/capture/TextCapture;Lcom/evsanix/datacapture/core/ui/DataCaptureView;)Lcom/evsanix/datacapture/text/ui/TextCaptureOverlay;", "")]
        public static unsafe TextCaptureOverlay Create(TextCapture textCapture, DataCaptureView view)
        {
            JniArgumentValue* args = stackalloc JniArgumentValue[2];
            args[0] = new JniArgumentValue(textCapture == null ? IntPtr.Zero : textCapture.Handle);
            args[1] = new JniArgumentValue(view == null ? IntPtr.Zero : view.Handle);
            // The argument order must match the newInstance signature: the capture first, then the
            // view.
            var result = _members.StaticMethods.InvokeObjectMethod(
                "newInstance.(Lcom/evsanix/datacapture/text/capture/TextCapture;Lcom/evsanix/datacapture/core/ui/DataCaptureView;)Lcom/evsanix/datacapture/text/ui/TextCaptureOverlay;", args);
            var overlay = GetObject<TextCaptureOverlay>(result.Handle, JniHandleOwnership.TransferLocalRef);
            // Both arguments are kept alive until the Java factory has returned, so their handles
            // stay valid for the whole call.
            GC.KeepAlive(textCapture);
            GC.KeepAlive(view);
            return overlay;
        }
    }
}
