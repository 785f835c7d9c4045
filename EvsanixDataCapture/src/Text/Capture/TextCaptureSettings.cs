/*
 * Adds the public .NET surface on top of the JNI bindings. It converts between TimeSpan and the
 * Java time interval, checks name and JSON arguments for null, and turns Java exceptions from the
 * location and JSON calls into ArgumentException. It also converts property values between .NET
 * and Java types. All three property getters treat a Java Integer equal to PropertyNotFound as a
 * missing key.
 */
using System;

using Com.Evsanix.Datacapture.Core.Internal.Sdk.Time;
using Java.Lang;
using Evsanix.DataCapture.Core.Additions;
using Evsanix.DataCapture.Core.Additions.Internal;
using Evsanix.DataCapture.Core.Area;

namespace Evsanix.DataCapture.Text.Capture
{
    public sealed partial class TextCaptureSettings
    {
        /// <summary>
        /// Sentinel compared against Integer results from GetPropertyInternal to detect a missing
        /// key.
        /// </summary>
        private static readonly int PropertyNotFound = -1;

        // Only needed to overwrite the return type and add the conversions from and to .NET types.
        public TimeSpan DuplicateFilter
        {
            // Goes through seconds stored as a float. For example, 1.5 s is set as 1.5f and read
            // back as TimeSpan.FromSeconds(1.5). Precision finer than a float can hold is lost in
            // the round trip.
            get => TimeSpan.FromSeconds(DuplicateFilterInternal.AsSeconds());
            set => DuplicateFilterInternal = TimeInterval.Seconds(Convert.ToSingle(value.TotalSeconds));
        }

        // Only needed to overwrite the return type
        public ILocationSelection? LocationSelection
        {
            get => LocationSelectionInternal;
            set
            {
                try
                {
                    LocationSelectionInternal = value;
                }
                catch (Java.Lang.Exception e)
                {
                    // Keeps the Java exception as InnerException so its details aren't lost.
                    throw new ArgumentException(e.Message, e);
                }
            }
        }

        public static TextCaptureSettings FromJson(string jsonData)
        {
            try
            {
                // The JSON text is null-checked before it crosses to Java, and parse errors from
                // Java surface as ArgumentException.
                return FromJsonInternal(ArgumentValidation.RequireNotNull(jsonData, nameof(jsonData)));
            }
            catch (Java.Lang.Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }

        public void UpdateFromJson(string jsonData)
        {
            try
            {
                // Same checking and exception mapping as FromJson, but applied to this existing
                // instance.
                UpdateFromJsonInternal(ArgumentValidation.RequireNotNull(jsonData, nameof(jsonData)));
            }
            catch (Java.Lang.Exception e)
            {
                throw new ArgumentException(e.Message, e);
            }
        }

        public void SetProperty(string name, object? value)
        {
            ArgumentValidation.RequireNotNull(name, nameof(name));
            ArgumentValidation.RequireNotNull(value, nameof(value));
            // The value is null-checked before conversion, and AndroidTypeConversion then turns it
            // into a Java object for the setter.
            Java.Lang.Object newValue = AndroidTypeConversion.ConvertToNative(value);
            SetPropertyInternal(name, newValue);
        }

        public object? GetProperty(string name)
        {
            ArgumentValidation.RequireNotNull(name, nameof(name));
            var property = GetPropertyInternal(name);
            // Returns null both for a missing key and when Java returns null. Any other value is
            // returned as the raw Java object, without conversion.
            if (property is Integer && ((Integer)property).IntValue() == PropertyNotFound)
            {
                return null;
            }
            return property;
        }

        public T? GetProperty<T>(string name)
        {
            ArgumentValidation.RequireNotNull(name, nameof(name));
            var property = GetPropertyInternal(name);
            // Unlike the untyped overload, a null result or the not-found sentinel throws. For
            // example, a Java Integer of -1 for key "x" gives "Property x not found."
            if (property == null || property is Integer && ((Integer)property).IntValue() == PropertyNotFound)
            {
                throw new ArgumentException($"Property {name} not found.", nameof(name));
            }
            return AndroidTypeConversion.ConvertFromNative<T>(property);
        }

        public bool TryGetProperty<T>(string name, out T result)
        {
            ArgumentValidation.RequireNotNull(name, nameof(name));
            // Set to default first so result has a value on every false return.
            result = default(T)!;
            var property = GetPropertyInternal(name);
            if (property == null || property is Integer && ((Integer)property).IntValue() == PropertyNotFound)
            {
                return false;
            }
            // Can still return false when the stored value doesn't convert to T.
            return AndroidTypeConversion.TryConvertFromNative(property, out result);
        }
    }
}
