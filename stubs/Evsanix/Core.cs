// Stand-in for the scanner SDK's Core API (capture context, camera, geometry, areas, views,
// viewfinders, styles, feedback, time and type conversion), as the app and EvsanixDataCapture call
// it; what they read back is kept. Licence: the stand-in accepts no key and never processes camera
// frames, so nothing is ever recognised from the camera.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Evsanix.DataCapture.Core.Capture;
using Evsanix.DataCapture.Core.Common.Geometry;
using Evsanix.DataCapture.Core.Source;
using Evsanix.DataCapture.Core.UI.Overlay;

namespace Evsanix.DataCapture.Core.Capture
{
    public interface IDataCaptureMode : IJavaObject
    {
    }

    public sealed class DataCaptureContext : Java.Lang.Object
    {
        DataCaptureContext()
        {
        }

        public static DataCaptureContext ForLicenseKey(string licenseKey) => new DataCaptureContext();

        public Task SetFrameSourceAsync(Camera frameSource) => Task.CompletedTask;
    }
}

namespace Evsanix.DataCapture.Core.Source
{
    public enum FrameSourceState
    {
        Off,
        On,
    }

    public enum TorchState
    {
        Off,
        On,
    }

    public sealed class CameraSettings : Java.Lang.Object
    {
    }

    /// <summary>The device's one camera; the device shows when it and its torch go on or off.</summary>
    public sealed class Camera
    {
        static readonly Camera Device = new Camera();
        TorchState torch;

        Camera()
        {
        }

        /// <summary>
        /// Always true in this stub, whatever the device. A real camera reports whether the device
        /// has a torch, so callers should not rely on a torch being there.
        /// </summary>
        public bool TorchAvailable => true;
        public TorchState DesiredTorchState
        {
            get => torch;
            set
            {
                torch = value;
                Android.Runtime.Device.Print("TORCH: " + value.ToString().ToLowerInvariant());
            }
        }

        public static Camera GetDefaultCamera() => Device;

        /// <summary>The camera answers once the UI work that asked for the settings is done.</summary>
        public Task ApplySettingsAsync(CameraSettings settings) => Task.Run(() => Android.Runtime.Device.OnUiThread(() => { }));

        /// <summary>
        /// Always reports success and never changes any state other than printing it. The bool
        /// result exists so that a real camera can report that a switch failed, so callers should
        /// still check it.
        /// </summary>
        public Task<bool> SwitchToDesiredStateAsync(FrameSourceState state)
        {
            Android.Runtime.Device.Print("CAMERA: " + state.ToString().ToLowerInvariant());
            return Task.FromResult(true);
        }
    }
}

namespace Evsanix.DataCapture.Core.Common.Geometry
{
    public enum MeasureUnit
    {
        Fraction,
    }

    public sealed class FloatWithUnit
    {
        public FloatWithUnit(float value, MeasureUnit unit)
        {
        }
    }

    public sealed class SizeWithUnit
    {
        public SizeWithUnit(FloatWithUnit width, FloatWithUnit height)
        {
        }
    }

    public sealed class PointWithUnit : Java.Lang.Object
    {
        public PointWithUnit(FloatWithUnit x, FloatWithUnit y)
        {
        }
    }

    public sealed class Quadrilateral : Java.Lang.Object
    {
    }
}

namespace Evsanix.DataCapture.Core.Area
{
    public interface ILocationSelection : IJavaObject
    {
    }

    public sealed class RectangularLocationSelection : Java.Lang.Object, ILocationSelection
    {
        RectangularLocationSelection()
        {
        }

        public static RectangularLocationSelection Create(SizeWithUnit size) => new RectangularLocationSelection();
    }
}

namespace Evsanix.DataCapture.Core.Data
{
    public interface IFrameData : IJavaObject
    {
    }
}

namespace Evsanix.DataCapture.Core.UI
{
    public sealed class DataCaptureView : Android.Widget.FrameLayout
    {
        readonly List<IDataCaptureOverlay> overlays = new List<IDataCaptureOverlay>();

        DataCaptureView(Context context) : base(context)
        {
        }

        public IReadOnlyList<IDataCaptureOverlay> Overlays => overlays;

        public static DataCaptureView Create(Context context, DataCaptureContext dataCaptureContext) => new DataCaptureView(context);

        public void AddOverlay(IDataCaptureOverlay overlay)
        {
            if (!overlays.Contains(overlay))
            {
                overlays.Add(overlay);
            }
        }

        public void RemoveOverlay(IDataCaptureOverlay overlay)
        {
            overlays.Remove(overlay);
        }
    }
}

namespace Evsanix.DataCapture.Core.UI.Overlay
{
    public interface IDataCaptureOverlay : IJavaObject
    {
    }
}

namespace Evsanix.DataCapture.Core.UI.Viewfinder
{
    public interface IViewfinder : IJavaObject
    {
    }

    public sealed class SpotlightViewfinder : Java.Lang.Object, IViewfinder
    {
        SpotlightViewfinder()
        {
        }

        public int EnabledBorderColor { get; set; }
        public int DisabledBorderColor { get; set; }

        public static SpotlightViewfinder Create() => new SpotlightViewfinder();

        public void SetSize(SizeWithUnit size)
        {
        }
    }
}

namespace Evsanix.DataCapture.Core.UI.Style
{
    public sealed class Brush : Java.Lang.Object
    {
        public Brush(int fillColor, int strokeColor, float strokeWidth)
        {
        }
    }
}

namespace Evsanix.DataCapture.Core.Common
{
    public sealed class Direction : Java.Lang.Object
    {
    }
}

namespace Evsanix.DataCapture.Core.Common.Feedback
{
    public sealed class Feedback : Java.Lang.Object
    {
    }
}

namespace Com.Evsanix.Datacapture.Core.Internal.Sdk.Time
{
    public sealed class TimeInterval : Java.Lang.Object
    {
        readonly float seconds;

        TimeInterval(float seconds)
        {
            this.seconds = seconds;
        }

        public static TimeInterval Seconds(float seconds) => new TimeInterval(seconds);

        public float AsSeconds() => seconds;
    }
}

namespace Evsanix.DataCapture.Core.Additions
{
    public sealed class Runnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        readonly Action action;

        public Runnable(Action action)
        {
            this.action = action;
        }

        public void Run() => action();
    }
}

namespace Evsanix.DataCapture.Core.Additions.Internal
{
    public static class AndroidTypeConversion
    {
        public static Java.Lang.Object ConvertToNative(object value)
        {
            switch (value)
            {
                case int i: return new Java.Lang.Integer(i);
                case long l: return new Java.Lang.Long(l);
                case float f: return new Java.Lang.Float(f);
                case double d: return new Java.Lang.Double(d);
                case bool b: return new Java.Lang.Boolean(b);
                case string s: return new Java.Lang.String(s);
                default: throw new ArgumentException($"No Java type for {value?.GetType().Name}.", nameof(value));
            }
        }

        public static T ConvertFromNative<T>(Java.Lang.Object value)
        {
            if (!TryConvertFromNative(value, out T result))
            {
                throw new InvalidCastException($"{value?.GetType().Name} is not a {typeof(T).Name}.");
            }
            return result;
        }

        public static bool TryConvertFromNative<T>(Java.Lang.Object value, out T result)
        {
            object plain = value switch
            {
                Java.Lang.Integer i => i.IntValue(),
                Java.Lang.Long l => l.LongValue(),
                Java.Lang.Float f => f.FloatValue(),
                Java.Lang.Double d => d.DoubleValue(),
                Java.Lang.Boolean b => b.BooleanValue(),
                Java.Lang.String s => s.ToString(),
                _ => value,
            };
            if (plain is T t)
            {
                result = t;
                return true;
            }
            result = default(T);
            return false;
        }
    }
}
