/*
 * Binds the Java text-capture settings class. It exposes accessors for duplicate filtering,
 * location selection and recognition direction, a static JSON factory, keyed property access and
 * in-place JSON update. Each call is made non-virtually through the static member table by a
 * name-plus-signature key. Most of these members are internal and are wrapped by the
 * TextCaptureSettings.cs partial, which converts types and turns Java exceptions into
 * ArgumentException. String arguments become Java strings whose local references are deleted in
 * finally blocks. Object arguments are kept alive until the Java call returns.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Com.Evsanix.Datacapture.Core.Internal.Sdk.Time;

namespace Evsanix.DataCapture.Text.Capture {

	[global::Android.Runtime.Register ("com/evsanix/datacapture/text/capture/TextCaptureSettings", DoNotGenerateAcw=true)]
	public sealed partial class TextCaptureSettings : global::Java.Lang.Object {

		static readonly Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/evsanix/datacapture/text/capture/TextCaptureSettings", typeof (global::Evsanix.DataCapture.Text.Capture.TextCaptureSettings));

		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java settings object. transfer decides ownership of javaReference.
		/// </summary>
		internal TextCaptureSettings (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Works with the Java TimeInterval type. The public DuplicateFilter property in the other
		/// partial converts it to and from TimeSpan.
		/// </summary>
		internal unsafe TimeInterval? DuplicateFilterInternal {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='getDuplicateFilter' and count(parameter)=0]"
			[Register ("getDuplicateFilter", "()Lcom/evsanix/datacapture/core/time/TimeInterval;", "")]
			get {
				const string __id = "getDuplicateFilter.()Lcom/evsanix/datacapture/core/time/TimeInterval;";
				// The returned local reference is passed to the managed wrapper with
				// TransferLocalRef, so the wrapper takes over its release.
				return global::Java.Lang.Object.GetObject<global::Com.Evsanix.Datacapture.Core.Internal.Sdk.Time.TimeInterval> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='setDuplicateFilter' and count(parameter)=1 and parameter[1][@type='com.evsanix.datacapture.core.time.TimeInterval']]"
			[Register ("setDuplicateFilter", "(Lcom/evsanix/datacapture/core/time/TimeInterval;)V", "")]
			set {
				const string __id = "setDuplicateFilter.(Lcom/evsanix/datacapture/core/time/TimeInterval;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null value is passed to Java as a null reference.
				__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				// Keeps the managed wrapper, and so its Java handle, reachable until the Java call
				// has returned. Without it, the wrapper could be finalized after its handle was
				// read.
				GC.KeepAlive (value);
			}
		}

		/// <summary>
		/// Typed as the ILocationSelection interface. The public LocationSelection property wraps
		/// the setter to turn Java exceptions into ArgumentException.
		/// </summary>
		internal unsafe global::Evsanix.DataCapture.Core.Area.ILocationSelection? LocationSelectionInternal {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='getLocationSelection' and count(parameter)=0]"
			[Register ("getLocationSelection", "()Lcom/evsanix/datacapture/core/area/LocationSelection;", "")]
			get {
				const string __id = "getLocationSelection.()Lcom/evsanix/datacapture/core/area/LocationSelection;";
				// Resolves the returned handle as the interface type and takes over the local
				// reference.
				return global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Core.Area.ILocationSelection> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='setLocationSelection' and count(parameter)=1 and parameter[1][@type='com.evsanix.datacapture.core.area.LocationSelection']]"
			[Register ("setLocationSelection", "(Lcom/evsanix/datacapture/core/area/LocationSelection;)V", "")]
			set {
				const string __id = "setLocationSelection.(Lcom/evsanix/datacapture/core/area/LocationSelection;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				GC.KeepAlive (value);
			}
		}

		/// <summary>
		/// Public with no wrapper in the other partial, so any Java exception from these calls
		/// reaches the caller unchanged.
		/// </summary>
		public unsafe global::Evsanix.DataCapture.Core.Common.Direction? RecognitionDirection {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='getRecognitionDirection' and count(parameter)=0]"
			[Register ("getRecognitionDirection", "()Lcom/evsanix/datacapture/core/common/Direction;", "")]
			get {
				const string __id = "getRecognitionDirection.()Lcom/evsanix/datacapture/core/common/Direction;";
				return global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Core.Common.Direction> (_members.InstanceMethods.InvokeNonvirtualObjectMethod (__id, this, null).Handle, JniHandleOwnership.TransferLocalRef);
			}
			// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='setRecognitionDirection' and count(parameter)=1 and parameter[1][@type='com.evsanix.datacapture.core.common.Direction']]"
			[Register ("setRecognitionDirection", "(Lcom/evsanix/datacapture/core/common/Direction;)V", "")]
			set {
				const string __id = "setRecognitionDirection.(Lcom/evsanix/datacapture/core/common/Direction;)V";
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// As in the other setters, a null Direction becomes a null Java reference.
				__args [0] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod (__id, this, __args);
				GC.KeepAlive (value);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='fromJson' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("fromJson", "(Ljava/lang/String;)Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;", "")]
		internal static unsafe global::Evsanix.DataCapture.Text.Capture.TextCaptureSettings FromJsonInternal (string? jsonData)
		{
			// Creates a local Java string reference. The finally block deletes it whether the call
			// returns normally or throws.
			IntPtr native_jsonData = JNIEnv.NewString (jsonData);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_jsonData);
				// Static call on the class rather than on an instance. The ! asserts that the
				// factory returns an object, and ownership of the result passes to the wrapper.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("fromJson.(Ljava/lang/String;)Lcom/evsanix/datacapture/text/capture/TextCaptureSettings;", __args);
				return global::Java.Lang.Object.GetObject<global::Evsanix.DataCapture.Text.Capture.TextCaptureSettings> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				JNIEnv.DeleteLocalRef (native_jsonData);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='getProperty' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("getProperty", "(Ljava/lang/String;)Ljava/lang/Object;", "")]
		internal unsafe global::Java.Lang.Object? GetPropertyInternal (string? key)
		{
			IntPtr native_key = JNIEnv.NewString (key);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_key);
				// Returns whatever Java object is stored under the key. The partial treats an
				// Integer equal to PropertyNotFound as a missing key.
				var __rm = _members.InstanceMethods.InvokeNonvirtualObjectMethod ("getProperty.(Ljava/lang/String;)Ljava/lang/Object;", this, __args);
				return global::Java.Lang.Object.GetObject<global::Java.Lang.Object> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_key);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='setProperty' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Object']]"
		[Register ("setProperty", "(Ljava/lang/String;Ljava/lang/Object;)V", "")]
		internal unsafe void SetPropertyInternal (string? key, global::Java.Lang.Object? value)
		{
			IntPtr native_key = JNIEnv.NewString (key);
			try {
				// Two slots: the key string first, then the value's handle, or IntPtr.Zero for
				// null.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (native_key);
				__args [1] = new JniArgumentValue ((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object) value).Handle);
				_members.InstanceMethods.InvokeNonvirtualVoidMethod ("setProperty.(Ljava/lang/String;Ljava/lang/Object;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_key);
				// KeepAlive sits in finally so the value stays reachable until after the Java
				// call, even if the call throws.
				GC.KeepAlive (value);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.evsanix.datacapture.text.capture']/class[@name='TextCaptureSettings']/method[@name='updateFromJson' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("updateFromJson", "(Ljava/lang/String;)V", "")]
		internal unsafe void UpdateFromJsonInternal (string? jsonData)
		{
			IntPtr native_jsonData = JNIEnv.NewString (jsonData);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_jsonData);
				// Changes this instance in place instead of returning a new settings object as
				// fromJson does.
				_members.InstanceMethods.InvokeNonvirtualVoidMethod ("updateFromJson.(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_jsonData);
			}
		}

	}
}
