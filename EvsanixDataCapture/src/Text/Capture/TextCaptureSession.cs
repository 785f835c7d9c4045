/*
 * Exposes a Java text-capture session to .NET. Each member calls a Java instance method
 * non-virtually, using a key built from the method name and its JNI signature, and converts the
 * result to a .NET type. Instances are created only from an existing Java handle, through the
 * internal constructor.
 */
using System;
using Android.Runtime;
using System.Collections.Generic;
using Evsanix.DataCapture.Core.Data;
using Evsanix.DataCapture.Text.Data;

namespace Evsanix.DataCapture.Text.Capture {

	[global::Android.Runtime.Register ("com/evsanix/datacapture/text/capture/TextCaptureSession", DoNotGenerateAcw=true)]
	public sealed class TextCaptureSession : global::Java.Lang.Object {

		/// <summary>
		/// Static member table shared by every instance. class_ref and ThresholdClass both read the
		/// class handle from it.
		/// </summary>
		static readonly Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/evsanix/datacapture/text/capture/TextCaptureSession", typeof (global::Evsanix.DataCapture.Text.Capture.TextCaptureSession));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object. transfer says whether this wrapper takes ownership of
		/// javaReference.
		/// </summary>
		internal TextCaptureSession (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		public unsafe long FrameSequenceId {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSession']/method[@name='getFrameSequenceId' and count(parameter)=0]"
			[Register ("getFrameSequenceId", "()J", "")]
			get {
				const string __id = "getFrameSequenceId.()J";
				// The signature "()J" means a Java long, which is read directly as an Int64.
				return _members.InstanceMethods.InvokeNonvirtualInt64Method (__id, this, null);
			}
		}

		public unsafe global::System.Collections.Generic.IList<global::Evsanix.DataCapture.Text.Data.CapturedText> NewlyCapturedTexts {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSession']/method[@name='getNewlyCapturedTexts' and count(parameter)=0]"
			[Register ("getNewlyCapturedTexts", "()Ljava/util/List;", "")]
			get {
				const string __id = "getNewlyCapturedTexts.()Ljava/util/List;";
				// The returned Java List's local reference is handed over with TransferLocalRef to
				// a JavaList wrapper. Each read of the property makes a new Java call and a new
				// wrapper.
				return Android.Runtime.JavaList<global::Evsanix.DataCapture.Text.Data.CapturedText>.FromJniHandle (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSession']/method[@name='toJson' and count(parameter)=0]"
		[Register ("toJson", "()Ljava/lang/String;", "")]
		public unsafe string? ToJson ()
		{
			const string __id = "toJson.()Ljava/lang/String;";
			// The returned Java string is converted to a .NET string. TransferLocalRef lets the
			// conversion release its local reference.
			return JNIEnv.GetString (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
		}

	}
}
