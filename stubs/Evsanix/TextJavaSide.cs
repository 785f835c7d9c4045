// Stand-in for the Java side of the scanner SDK's text-capture part, which EvsanixDataCapture's JNI
// calls reach: plain classes named after the Java classes, whose methods carry the Java method names.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Com.Evsanix.Datacapture.Core.Internal.Sdk.Time;
using Com.Evsanix.Datacapture.Text.Data;
using Com.Evsanix.Datacapture.Text.Feedback;
using Evsanix.DataCapture.Core.Area;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Common;
using Evsanix.DataCapture.Core.Common.Geometry;
using Evsanix.DataCapture.Core.Source;
using Evsanix.DataCapture.Core.UI;
using Evsanix.DataCapture.Core.UI.Style;
using Evsanix.DataCapture.Core.UI.Viewfinder;

namespace Com.Evsanix.Datacapture.Text.Capture
{
    public sealed class TextCaptureSettings
    {
        readonly Dictionary<string, Java.Lang.Object> properties = new Dictionary<string, Java.Lang.Object>();
        TimeInterval duplicateFilter = TimeInterval.Seconds(0f);
        ILocationSelection locationSelection;
        Direction recognitionDirection;

        public string Regex { get; private set; }

        public static TextCaptureSettings fromJson(string json)
        {
            var settings = new TextCaptureSettings();
            settings.updateFromJson(json);
            return settings;
        }

        public void updateFromJson(string json)
        {
            using (var document = JsonDocument.Parse(json))
            {
                if (document.RootElement.TryGetProperty("regex", out var regex))
                {
                    Regex = regex.GetString();
                }
            }
        }

        public TimeInterval getDuplicateFilter() => duplicateFilter;
        public void setDuplicateFilter(TimeInterval value) => duplicateFilter = value;
        public ILocationSelection getLocationSelection() => locationSelection;
        public void setLocationSelection(ILocationSelection value) => locationSelection = value;
        public Direction getRecognitionDirection() => recognitionDirection;
        public void setRecognitionDirection(Direction value) => recognitionDirection = value;

        /// <summary>An unknown key gives Integer -1.</summary>
        public Java.Lang.Object getProperty(string key) =>
            properties.TryGetValue(key, out var value) ? value : new Java.Lang.Integer(-1);

        public void setProperty(string key, Java.Lang.Object value) => properties[key] = value;
    }

    public sealed class TextCapture
    {
        readonly List<object> listeners = new List<object>();
        readonly DataCaptureContext context;
        bool enabled = true;
        TextCaptureFeedback feedback = TextCaptureFeedback.defaultFeedback();
        PointWithUnit pointOfInterest;

        TextCapture(DataCaptureContext context, TextCaptureSettings settings)
        {
            this.context = context;
            Settings = settings;
        }

        public TextCaptureSettings Settings { get; private set; }
        public IReadOnlyList<object> Listeners => listeners;

        public static TextCapture forDataCaptureContext(DataCaptureContext context, TextCaptureSettings settings) =>
            new TextCapture(context, settings);

        public static TextCapture fromJson(DataCaptureContext context, string json) =>
            new TextCapture(context, TextCaptureSettings.fromJson(json));

        public static CameraSettings createRecommendedCameraSettings() => new CameraSettings();

        public void updateFromJson(string json) => Settings.updateFromJson(json);
        public void applySettings(TextCaptureSettings settings) => Settings = settings;

        public void applySettings(TextCaptureSettings settings, Java.Lang.IRunnable whenDone)
        {
            Settings = settings;
            whenDone?.Run();
        }

        public bool isEnabled() => enabled;
        public void setEnabled(bool value) => enabled = value;
        public DataCaptureContext getDataCaptureContext() => context;
        public TextCaptureFeedback getFeedback() => feedback;
        public void setFeedback(TextCaptureFeedback value) => feedback = value;
        public PointWithUnit getPointOfInterest() => pointOfInterest;
        public void setPointOfInterest(PointWithUnit value) => pointOfInterest = value;
        public void addListener(object listener) => listeners.Add(listener);
        public void removeListener(object listener) => listeners.Remove(listener);
    }

    public sealed class TextCaptureSession
    {
        readonly IList newlyCapturedTexts;

        public TextCaptureSession(params string[] texts)
        {
            newlyCapturedTexts = texts.Select(text => new CapturedText(text)).ToList();
        }

        public IList getNewlyCapturedTexts() => newlyCapturedTexts;
    }
}

namespace Com.Evsanix.Datacapture.Text.Data
{
    public sealed class CapturedText
    {
        readonly string value;

        public CapturedText(string value)
        {
            this.value = value;
        }

        public string getValue() => value;
    }
}

namespace Com.Evsanix.Datacapture.Text.Ui
{
    public sealed class TextCaptureOverlay
    {
        Brush brush = defaultBrush();
        bool shouldShowScanAreaGuides;
        IViewfinder viewfinder;

        public static TextCaptureOverlay newInstance(Capture.TextCapture textCapture, DataCaptureView view) =>
            new TextCaptureOverlay();

        /// <summary>No fill, a white stroke one unit wide.</summary>
        public static Brush defaultBrush() => new Brush(0, -1, 1f);

        public Brush getBrush() => brush;
        public void setBrush(Brush value) => brush = value;
        public bool getShouldShowScanAreaGuides() => shouldShowScanAreaGuides;
        public void setShouldShowScanAreaGuides(bool value) => shouldShowScanAreaGuides = value;
        public IViewfinder getViewfinder() => viewfinder;
        public void setViewfinder(IViewfinder value) => viewfinder = value;
    }
}

namespace Com.Evsanix.Datacapture.Text.Feedback
{
    using Feedback = global::Evsanix.DataCapture.Core.Common.Feedback.Feedback;

    public sealed class TextCaptureFeedback
    {
        Feedback success;

        public static TextCaptureFeedback defaultFeedback() => new TextCaptureFeedback { success = new Feedback() };

        public Feedback getSuccess() => success;
        public void setSuccess(Feedback value) => success = value;
    }
}
