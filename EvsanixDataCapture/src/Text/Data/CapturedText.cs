/*
 * Read-only wrapper over a Java captured-text object that exposes its string value and its
 * Quadrilateral location. Each read calls the Java getter again rather than caching the result.
 */
using System;

using Android.Runtime;
using Java.Interop;
using Evsanix.DataCapture.Core.Common.Geometry;

namespace Evsanix.DataCapture.Text.Data
{
    [Register("com/evsanix/datacapture/text/data/CapturedText", DoNotGenerateAcw = true)]
    public sealed class CapturedText : Java.Lang.Object
    {
        /// <summary>
        /// Method table for the Java class; both getters resolve their Java methods through it.
        /// </summary>
        private static readonly JniPeerMembers _members =
            new XAPeerMembers("com/evsanix/datacapture/text/data/CapturedText", typeof(CapturedText));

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
        /// Instances come only from wrapping existing Java objects, since no other constructor is
        /// declared.
        /// </summary>
        internal CapturedText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public unsafe Quadrilateral Location
        {
            [Register("getLocation", "()Lcom/evsanix/datacapture/core/common/geometry/Quadrilateral;", "")]
            get
            {
                // GetObject takes over the returned local reference and wraps it as a
                // Quadrilateral.
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod(
                    "getLocation.()Lcom/evsanix/datacapture/core/common/geometry/Quadrilateral;", this, null);
                return GetObject<Quadrilateral>(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }

        public unsafe string Value
        {
            [Register("getValue", "()Ljava/lang/String;", "")]
            get
            {
                var result = _members.InstanceMethods.InvokeNonvirtualObjectMethod("getValue.()Ljava/lang/String;", this, null);
                // GetString copies the Java string into a .NET string and, with TransferLocalRef,
                // releases the local reference. A null Java string gives null.
                return JNIEnv.GetString(result.Handle, JniHandleOwnership.TransferLocalRef);
            }
        }
    }
}
