/*
 * Wraps a Java object that implements the text-capture listener interface so .NET code can call
 * it. It also supplies the static entry points through which calls from Java reach a managed
 * listener. The constructor checks the handle against the interface class and caches a global
 * reference to the object's own runtime class, which Dispose releases. Each of the three callbacks
 * has two halves. The first is a cached delegate over a static n_ method that resolves Java
 * handles to managed objects and forwards the call. The second is an instance method that looks up
 * its Java method ID once and calls it through JNI.
 */
using System;
using Java.Interop;
using Android.Runtime;
using Evsanix.DataCapture.Core.Data;

namespace Evsanix.DataCapture.Text.Capture {
	[global::Android.Runtime.Register ("com/evsanix/datacapture/text/capture/TextCaptureListener", DoNotGenerateAcw=true)]
	internal class ITextCaptureListenerInvoker : global::Java.Lang.Object, global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener {
		/// <summary>
		/// Static member table for the Java interface type. java_class_ref reads the class handle
		/// from it for the instance check in Validate.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/evsanix/datacapture/text/capture/TextCaptureListener", typeof (ITextCaptureListenerInvoker));

		/// <summary>
		/// Global reference to the wrapped object's runtime class rather than the interface class.
		/// Method IDs are looked up on it and it is reported as ThresholdClass. It is IntPtr.Zero
		/// after Dispose.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Hides the inherited GetObject and returns the managed peer for the handle, typed as the
		/// listener interface. The transfer argument decides who owns the reference.
		/// </summary>
		public static new global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener> (handle, transfer);
		}

		/// <summary>
		/// Runs inside the base initializer, so it executes before any construction. A handle whose
		/// Java class doesn't implement the interface is rejected with an InvalidCastException
		/// naming both classes.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!global::Android.Runtime.JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
				            global::Android.Runtime.JNIEnv.GetClassNameFromInstance (handle), "com.evsanix.datacapture.text.capture.TextCaptureListener"));
			return handle;
		}

		/// <summary>
		/// Deletes the global class reference at most once. The field is zeroed, so a repeated
		/// Dispose skips the delete, and then the base class releases the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				global::Android.Runtime.JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ITextCaptureListenerInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference, which is valid only within the current JNI
			// frame. It is promoted to a global reference for later calls, and the local reference
			// is deleted at once so it doesn't take up a slot in the local reference table.
			IntPtr local_ref = JNIEnv.GetObjectClass (((global::Java.Lang.Object) this).Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate? cb_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_;
#pragma warning disable 0169
		/// <summary>
		/// The cast to _JniMarshal_PPL_V fixes the native shape: JNI environment, receiver, one
		/// object handle, no return value. JNINativeWrapper.CreateDelegate wraps the static method
		/// so it can serve as the native callback.
		/// </summary>
		static Delegate GetOnObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_Handler ()
		{
			if (cb_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_ == null)
				cb_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_);
			return cb_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_;
		}

		/// <summary>
		/// Both handles are looked up with DoNotTransfer because the JNI call keeps ownership of
		/// these references. The call then goes to the managed listener behind native__this.
		/// </summary>
		static void n_OnObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_ (IntPtr jnienv, IntPtr native__this, IntPtr native_textCapture)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var textCapture = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.TextCapture> (native_textCapture, JniHandleOwnership.DoNotTransfer)!;
			__this.OnObservationStarted (textCapture);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cached per instance. IntPtr.Zero means it hasn't been looked up yet, so the
		/// first call pays for GetMethodID.
		/// </summary>
		IntPtr id_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_;
		public unsafe void OnObservationStarted (global::Evsanix.DataCapture.Text.Capture.TextCapture textCapture)
		{
			if (id_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_ == IntPtr.Zero)
				id_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_ = JNIEnv.GetMethodID (class_ref, "onObservationStarted", "(Lcom/evsanix/datacapture/text/capture/TextCapture;)V");
			// Uses one stack-allocated argument slot. A null textCapture is passed to Java as a
			// null reference (IntPtr.Zero).
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (textCapture == null ? IntPtr.Zero : ((global::Java.Lang.Object) textCapture).Handle);
			// CallVoidMethod dispatches virtually, so the wrapped Java object's own implementation
			// runs.
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_, __args);
		}

		/// <summary>
		/// Same lazy caching as the observation-started delegate, for the stop callback.
		/// </summary>
		static Delegate? cb_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_;
#pragma warning disable 0169
		static Delegate GetOnObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_Handler ()
		{
			if (cb_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_ == null)
				cb_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_OnObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_);
			return cb_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_;
		}

		/// <summary>
		/// Mirrors the start entry point. Handles are borrowed, not owned, and the call is
		/// forwarded to the managed listener's OnObservationStopped.
		/// </summary>
		static void n_OnObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_ (IntPtr jnienv, IntPtr native__this, IntPtr native_textCapture)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var textCapture = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.TextCapture> (native_textCapture, JniHandleOwnership.DoNotTransfer)!;
			__this.OnObservationStopped (textCapture);
		}
#pragma warning restore 0169

		/// <summary>
		/// Method ID cached on first use, as for onObservationStarted.
		/// </summary>
		IntPtr id_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_;
		public unsafe void OnObservationStopped (global::Evsanix.DataCapture.Text.Capture.TextCapture textCapture)
		{
			if (id_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_ == IntPtr.Zero)
				id_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_ = JNIEnv.GetMethodID (class_ref, "onObservationStopped", "(Lcom/evsanix/datacapture/text/capture/TextCapture;)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (textCapture == null ? IntPtr.Zero : ((global::Java.Lang.Object) textCapture).Handle);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_, __args);
		}

		static Delegate? cb_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_;
#pragma warning disable 0169
		static Delegate GetOnTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_Handler ()
		{
			// _JniMarshal_PPLLL_V adds two more object handles, for session and frame data, to the
			// start/stop shape.
			if (cb_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_ == null)
				cb_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_V) n_OnTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_);
			return cb_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_;
		}

		/// <summary>
		/// Resolves all three borrowed handles, with frameData typed as the IFrameData interface,
		/// before forwarding.
		/// </summary>
		static void n_OnTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_ (IntPtr jnienv, IntPtr native__this, IntPtr native_textCapture, IntPtr native_session, IntPtr native_frameData)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.ITextCaptureListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var textCapture = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.TextCapture> (native_textCapture, JniHandleOwnership.DoNotTransfer)!;
			var session = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.TextCaptureSession> (native_session, JniHandleOwnership.DoNotTransfer)!;
			var frameData = global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Core.Data.IFrameData> (native_frameData, JniHandleOwnership.DoNotTransfer)!;
			__this.OnTextCaptured (textCapture, session, frameData);
		}
#pragma warning restore 0169

		/// <summary>
		/// Looked up with a signature that must list the three parameter types in the same order as
		/// the argument slots below.
		/// </summary>
		IntPtr id_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_;
		public unsafe void OnTextCaptured (global::Evsanix.DataCapture.Text.Capture.TextCapture textCapture, global::Evsanix.DataCapture.Text.Capture.TextCaptureSession session, global::Evsanix.DataCapture.Core.Data.IFrameData frameData)
		{
			if (id_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_ == IntPtr.Zero)
				id_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_ = JNIEnv.GetMethodID (class_ref, "onTextCaptured", "(Lcom/evsanix/datacapture/text/capture/TextCapture;Lcom/evsanix/datacapture/text/capture/TextCaptureSession;Lcom/evsanix/datacapture/core/data/FrameData;)V");
			// The three slots follow the order textCapture, session, frameData from the signature
			// string. Each null argument becomes IntPtr.Zero.
			JValue* __args = stackalloc JValue [3];
			__args [0] = new JValue (textCapture == null ? IntPtr.Zero : ((global::Java.Lang.Object) textCapture).Handle);
			__args [1] = new JValue (session == null ? IntPtr.Zero : ((global::Java.Lang.Object) session).Handle);
			__args [2] = new JValue (frameData == null ? IntPtr.Zero : ((global::Java.Lang.Object) frameData).Handle);
			JNIEnv.CallVoidMethod (((global::Java.Lang.Object) this).Handle, id_onTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_, __args);
		}

		/// <summary>
		/// Handle of the interface class from the static member table. Within this class it is used
		/// only by Validate.
		/// </summary>
		private static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the cached runtime class of the wrapped object, not the interface class held in
		/// _members.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

	}
}
