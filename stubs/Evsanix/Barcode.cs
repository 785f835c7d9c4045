// Stand-in for the scanner SDK's Barcode API (symbologies, capture settings, capture mode, session,
// listener and overlay), as the app calls it; what the app reads back is kept. A session is
// built only by a caller handing the listeners a recognised result.
using System.Collections.Generic;
using Android.Runtime;
using Evsanix.DataCapture.Barcode.Capture;
using Evsanix.DataCapture.Barcode.Data;
using Evsanix.DataCapture.Core.Area;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Data;
using Evsanix.DataCapture.Core.Source;
using Evsanix.DataCapture.Core.UI;
using Evsanix.DataCapture.Core.UI.Overlay;
using Evsanix.DataCapture.Core.UI.Viewfinder;

namespace Evsanix.DataCapture.Barcode.Data
{
    public enum Symbology
    {
        Ean13Upca,
        Upce,
        Code39,
        Ean8,
        Code128,
        InterleavedTwoOfFive,
        Code93,
        Codabar,
        Gs1Databar,
        Gs1DatabarExpanded,
        MsiPlessey,
    }

    public sealed class Barcode
    {
        public Barcode(string data, Symbology symbology)
        {
            Data = data;
            Symbology = symbology;
        }

        public string Data { get; }
        public Symbology Symbology { get; }
    }
}

namespace Evsanix.DataCapture.Barcode.Capture
{
    public sealed class SymbologySettings
    {
        internal SymbologySettings()
        {
        }

        public bool Enabled { get; set; }
        public ICollection<short> ActiveSymbolCounts { get; set; } = new HashSet<short>();

        public void SetExtensionEnabled(string extension, bool enabled)
        {
        }
    }

    public sealed class BarcodeCaptureSettings
    {
        readonly Dictionary<Symbology, SymbologySettings> symbologySettings = new Dictionary<Symbology, SymbologySettings>();

        BarcodeCaptureSettings()
        {
        }

        public ILocationSelection LocationSelection { get; set; }

        public static BarcodeCaptureSettings Create() => new BarcodeCaptureSettings();

        public void EnableSymbologies(ICollection<Symbology> symbologies)
        {
            foreach (var symbology in symbologies)
            {
                GetSymbologySettings(symbology).Enabled = true;
            }
        }

        public SymbologySettings GetSymbologySettings(Symbology symbology)
        {
            if (!symbologySettings.TryGetValue(symbology, out var settings))
            {
                settings = new SymbologySettings();
                symbologySettings[symbology] = settings;
            }
            return settings;
        }
    }

    public interface IBarcodeCaptureListener : IJavaObject
    {
        void OnObservationStarted(BarcodeCapture barcodeCapture);
        void OnObservationStopped(BarcodeCapture barcodeCapture);
        void OnBarcodeScanned(BarcodeCapture barcodeCapture, BarcodeCaptureSession session, IFrameData data);
        void OnSessionUpdated(BarcodeCapture barcodeCapture, BarcodeCaptureSession session, IFrameData data);
    }

    public sealed class BarcodeCapture : Java.Lang.Object, IDataCaptureMode
    {
        readonly List<IBarcodeCaptureListener> listeners = new List<IBarcodeCaptureListener>();

        BarcodeCapture()
        {
        }

        public IReadOnlyList<IBarcodeCaptureListener> Listeners => listeners;
        public bool Enabled { get; set; } = true;
        public static CameraSettings RecommendedCameraSettings => new CameraSettings();

        public static BarcodeCapture Create(DataCaptureContext context, BarcodeCaptureSettings settings) => new BarcodeCapture();

        public void AddListener(IBarcodeCaptureListener listener)
        {
            listeners.Add(listener);
        }
    }

    public sealed class BarcodeCaptureSession : Java.Lang.Object
    {
        public BarcodeCaptureSession(IList<Data.Barcode> newlyRecognizedBarcodes)
        {
            NewlyRecognizedBarcodes = newlyRecognizedBarcodes;
        }

        public IList<Data.Barcode> NewlyRecognizedBarcodes { get; }
    }
}

namespace Evsanix.DataCapture.Barcode.UI.Overlay
{
    public sealed class BarcodeCaptureOverlay : Java.Lang.Object, IDataCaptureOverlay
    {
        BarcodeCaptureOverlay()
        {
        }

        public IViewfinder Viewfinder { get; set; }

        public static BarcodeCaptureOverlay Create(BarcodeCapture barcodeCapture, DataCaptureView view) => new BarcodeCaptureOverlay();
    }
}
