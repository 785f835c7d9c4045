/*
 * Binds a Java text-capture listener to C#, delivering callbacks when observation starts or stops
 * and when text is captured from a frame.
 */
using Android.Runtime;
using Evsanix.DataCapture.Core.Data;

namespace Evsanix.DataCapture.Text.Capture
{
    /// <summary>
    /// Ties this interface to the Java type by its JNI name; the named invoker wraps Java objects
    /// implementing the listener so managed code can call them.
    /// </summary>
    [Register("com/evsanix/datacapture/text/capture/TextCaptureListener", "", "Evsanix.DataCapture.Text.Capture.ITextCaptureListenerInvoker")]
    public interface ITextCaptureListener : IJavaObject
    {
        [Register("onObservationStarted", "(Lcom/evsanix/datacapture/text/capture/TextCapture;)V", "GetOnObservationStarted_Lcom_evsanix_datacapture_text_capture_TextCapture_Handler:Evsanix.DataCapture.Text.Capture.ITextCaptureListenerInvoker, ZenmeRia")]
        void OnObservationStarted(TextCapture textCapture);

        [Register("onObservationStopped", "(Lcom/evsanix/datacapture/text/capture/TextCapture;)V", "GetOnObservationStopped_Lcom_evsanix_datacapture_text_capture_TextCapture_Handler:Evsanix.DataCapture.Text.Capture.ITextCaptureListenerInvoker, ZenmeRia")]
        void OnObservationStopped(TextCapture textCapture);

        /// <summary>
        /// Its JNI signature takes the capture, session and frame data and returns void; the Java
        /// FrameData argument surfaces here as IFrameData.
        /// </summary>
        [Register("onTextCaptured", "(Lcom/evsanix/datacapture/text/capture/TextCapture;Lcom/evsanix/datacapture/text/capture/TextCaptureSession;Lcom/evsanix/datacapture/core/data/FrameData;)V", "GetOnTextCaptured_Lcom_evsanix_datacapture_text_capture_TextCapture_Lcom_evsanix_datacapture_text_capture_TextCaptureSession_Lcom_evsanix_datacapture_core_data_FrameData_Handler:Evsanix.DataCapture.Text.Capture.ITextCaptureListenerInvoker, ZenmeRia")]
        void OnTextCaptured(TextCapture textCapture, TextCaptureSession session, IFrameData frameData);
    }
}
