/*
 * Declares the JNI callback shapes used by the listener: JNI environment, receiver and one or
 * three object handles, with no return value.
 */
using System;

delegate void _JniMarshal_PPL_V (IntPtr jnienv, IntPtr klass, IntPtr p0);
delegate void _JniMarshal_PPLLL_V (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1, IntPtr p2);
