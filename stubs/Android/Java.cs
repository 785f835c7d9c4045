// Stand-in for the Java side of Mono.Android (Java.Lang, Java.IO, Java.Interop, Android.Runtime):
// one table of handles for Java objects, JNI strings and classes, and JNI calls that reach the
// Java-side object the handle or class names. A Java-side class is a plain C# class named after
// the Java one (com/x/y/Z is Com.X.Y.Z) whose public methods carry the Java method names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace Java.Interop
{
    public static class JavaVM
    {
        sealed class JavaClass
        {
            public string Name;
            public Type Type;
        }

        sealed class Pending
        {
        }

        static readonly object Gate = new object();
        static readonly Dictionary<IntPtr, object> Objects = new Dictionary<IntPtr, object>();
        static readonly Dictionary<object, IntPtr> Handles = new Dictionary<object, IntPtr>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<IntPtr, Java.Lang.Object> Peers = new Dictionary<IntPtr, Java.Lang.Object>();
        static readonly Dictionary<string, IntPtr> Classes = new Dictionary<string, IntPtr>();
        static readonly List<string> MethodIds = new List<string>();
        static long next;

        /// <summary>The handle of a Java object: the same handle for the same object; each string gets its own.</summary>
        public static IntPtr NewRef(object javaObject)
        {
            if (javaObject == null)
            {
                return IntPtr.Zero;
            }
            if (javaObject is Java.Lang.Object peer)
            {
                return peer.Handle;
            }
            lock (Gate)
            {
                if (!(javaObject is string) && Handles.TryGetValue(javaObject, out var known))
                {
                    return known;
                }
                var handle = (IntPtr)(++next);
                Objects[handle] = javaObject;
                if (!(javaObject is string))
                {
                    Handles[javaObject] = handle;
                }
                return handle;
            }
        }

        /// <summary>The Java object behind a handle: a Java-side object, a string, or a managed Java.Lang.Object.</summary>
        public static object Deref(IntPtr handle)
        {
            lock (Gate)
            {
                return handle != IntPtr.Zero && Objects.TryGetValue(handle, out var o) ? o : null;
            }
        }

        internal static void DeleteString(IntPtr handle)
        {
            lock (Gate)
            {
                if (Objects.TryGetValue(handle, out var o) && o is string)
                {
                    Objects.Remove(handle);
                }
            }
        }

        internal static IntPtr NewPending()
        {
            return NewRef(new Pending());
        }

        internal static void Bind(IntPtr handle, Java.Lang.Object peer)
        {
            lock (Gate)
            {
                if (!Objects.TryGetValue(handle, out var o) || o is Pending)
                {
                    Objects[handle] = peer;
                    Handles[peer] = handle;
                }
                Peers[handle] = peer;
            }
        }

        internal static IntPtr Register(Java.Lang.Object self)
        {
            var handle = NewRef(new Pending());
            Bind(handle, self);
            return handle;
        }

        internal static object Peer(IntPtr handle, Type type, JniHandleOwnership transfer)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }
            lock (Gate)
            {
                if (Peers.TryGetValue(handle, out var peer) && type.IsInstanceOfType(peer))
                {
                    return peer;
                }
            }
            var target = Deref(handle);
            if (type.IsInstanceOfType(target))
            {
                return target;
            }
            if (type == typeof(string))
            {
                return target?.ToString();
            }
            if (type.IsInterface)
            {
                var invoker = type.GetCustomAttribute<RegisterAttribute>()?.Connector;
                type = (string.IsNullOrEmpty(invoker) ? null : type.Assembly.GetType(invoker))
                       ?? throw new InvalidCastException($"{target?.GetType().Name} is not a {type.Name}");
            }
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { handle, transfer }, null);
        }

        internal static IntPtr FindClass(string jniName)
        {
            lock (Gate)
            {
                if (Classes.TryGetValue(jniName, out var handle))
                {
                    return handle;
                }
            }
            var cls = NewRef(new JavaClass { Name = jniName });
            lock (Gate)
            {
                Classes[jniName] = cls;
            }
            return cls;
        }

        static JavaClass ClassOf(IntPtr cls, Type managedPeer)
        {
            var jc = (JavaClass)Deref(cls);
            if (jc.Type == null)
            {
                var parts = jc.Name.Split('/');
                var name = string.Join(".", parts.Select((p, i) => i == parts.Length - 1 ? p.Replace('$', '+') : char.ToUpperInvariant(p[0]) + p.Substring(1)));
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
                if (managedPeer != null)
                {
                    assemblies.AddRange(managedPeer.Assembly.GetReferencedAssemblies().Select(Assembly.Load));
                }
                jc.Type = assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
                          ?? throw new Java.Lang.Exception("java.lang.NoClassDefFoundError: " + jc.Name);
            }
            return jc;
        }

        internal static string ClassName(IntPtr handle)
        {
            var o = Deref(handle);
            var register = o?.GetType().GetCustomAttribute<RegisterAttribute>();
            return register?.Name ?? string.Join("/", (o?.GetType().FullName ?? "java.lang.Object").Split('.').Select((p, i) => i == 0 ? p.ToLowerInvariant() : p));
        }

        internal static bool IsInstanceOf(IntPtr handle, IntPtr cls)
        {
            var name = ((JavaClass)Deref(cls)).Name;
            var type = Deref(handle)?.GetType();
            return type != null && (ClassName(handle) == name
                || type.GetInterfaces().Concat(new[] { type }).Any(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == name));
        }

        internal static IntPtr GetObjectClass(IntPtr handle)
        {
            return FindClass(ClassName(handle));
        }

        internal static IntPtr MethodId(string name, string signature)
        {
            lock (Gate)
            {
                MethodIds.Add(name + "." + signature);
                return (IntPtr)MethodIds.Count;
            }
        }

        internal static string MethodOf(IntPtr id)
        {
            lock (Gate)
            {
                return MethodIds[(int)id - 1];
            }
        }

        internal static object CreateInstance(string jniName, Type managedPeer, string signature, ReadOnlySpan<JniArgumentValue> args)
        {
            var type = ClassOf(FindClass(jniName), managedPeer).Type;
            var types = ParameterTypes(signature);
            // Picks the first public constructor with as many parameters as the signature lists,
            // without checking their types, unlike JNI, which finds the constructor by its whole
            // signature.
            var ctor = type.GetConstructors().First(c => c.GetParameters().Length == types.Count);
            var values = Convert(ctor.GetParameters(), types, args);
            return Call(() => ctor.Invoke(values));
        }

        /// <summary>Calls "name.(signature)" on the object behind target, or the static method of cls, as JNI does.</summary>
        internal static object Invoke(IntPtr target, IntPtr cls, Type managedPeer, string encodedMember, ReadOnlySpan<JniArgumentValue> args)
        {
            var dot = encodedMember.IndexOf(".(", StringComparison.Ordinal);
            var name = encodedMember.Substring(0, dot);
            var signature = encodedMember.Substring(dot + 1);
            var self = target == IntPtr.Zero ? null : Deref(target) ?? throw new Java.Lang.Exception("java.lang.NullPointerException");
            var type = self?.GetType() ?? ClassOf(cls, managedPeer).Type;
            if (self is Java.Lang.Object)
            {
                // A managed object implementing a Java interface answers under the C# name.
                name = char.ToUpperInvariant(name[0]) + name.Substring(1);
            }
            var types = ParameterTypes(signature);
            // Methods are matched by name and parameter count only, so overloads with the same
            // count are not told apart, unlike JNI, which resolves the full signature.
            var method = type.GetMethods(BindingFlags.Public | (self == null ? BindingFlags.Static : BindingFlags.Instance))
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == types.Count)
                ?? throw new Java.Lang.Exception($"java.lang.NoSuchMethodError: {type.Name}.{encodedMember}");
            var values = Convert(method.GetParameters(), types, args);
            var result = Call(() => method.Invoke(self, values));
            var returns = signature.Substring(signature.IndexOf(')') + 1);
            return returns[0] == 'L' || returns[0] == '[' ? new JniObjectReference(NewRef(result)) : result;
        }

        static object Call(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e) when (!(e.InnerException is Java.Lang.Exception))
            {
                throw new Java.Lang.Exception(e.InnerException.Message, e.InnerException);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        internal static List<char> ParameterTypes(string signature)
        {
            var types = new List<char>();
            for (int i = 1; signature[i] != ')'; i++)
            {
                var start = i;
                while (signature[i] == '[')
                {
                    i++;
                }
                if (signature[i] == 'L')
                {
                    i = signature.IndexOf(';', i);
                }
                types.Add(signature[start] == '[' ? 'L' : signature[start]);
            }
            return types;
        }

        static object[] Convert(ParameterInfo[] parameters, List<char> types, ReadOnlySpan<JniArgumentValue> args)
        {
            var values = new object[types.Count];
            for (int i = 0; i < values.Length; i++)
            {
                var a = args[i];
                switch (types[i])
                {
                    case 'Z': values[i] = a.J != 0; break;
                    case 'I': values[i] = (int)a.J; break;
                    case 'J': values[i] = a.J; break;
                    case 'F': values[i] = (float)a.D; break;
                    case 'D': values[i] = a.D; break;
                    default: values[i] = Peer((IntPtr)a.J, parameters[i].ParameterType, JniHandleOwnership.DoNotTransfer); break;
                }
            }
            return values;
        }
    }

    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }

    public struct JniArgumentValue
    {
        internal readonly long J;
        internal readonly double D;

        public JniArgumentValue(bool value) : this() { J = value ? 1 : 0; }
        public JniArgumentValue(int value) : this() { J = value; }
        public JniArgumentValue(long value) : this() { J = value; }
        public JniArgumentValue(float value) : this() { D = value; }
        public JniArgumentValue(double value) : this() { D = value; }
        public JniArgumentValue(IntPtr value) : this() { J = (long)value; }
    }

    public sealed class JniType
    {
        internal JniType(IntPtr cls)
        {
            PeerReference = new JniObjectReference(cls);
        }

        public JniObjectReference PeerReference { get; }
    }

    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceMethods = new JniInstanceMethods(this);
            StaticMethods = new JniStaticMethods(this);
        }

        internal string JniPeerTypeName { get; }
        public Type ManagedPeerType { get; }
        public JniType JniPeerType => new JniType(JavaVM.FindClass(JniPeerTypeName));
        public JniInstanceMethods InstanceMethods { get; }
        public JniStaticMethods StaticMethods { get; }

        internal object Call(IJavaObject self, string encodedMember, JniArgumentValue[] args)
        {
            return JavaVM.Invoke(self?.Handle ?? IntPtr.Zero, JniPeerType.PeerReference.Handle, ManagedPeerType, encodedMember, args);
        }

        public sealed unsafe class JniInstanceMethods
        {
            readonly JniPeerMembers members;

            internal JniInstanceMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            internal static JniArgumentValue[] Args(string encodedMember, JniArgumentValue* args)
            {
                var copy = new JniArgumentValue[JavaVM.ParameterTypes(encodedMember.Substring(encodedMember.IndexOf('('))).Count];
                for (int i = 0; i < copy.Length; i++) copy[i] = args[i];
                return copy;
            }

            public JniObjectReference InvokeNonvirtualObjectMethod(string encodedMember, IJavaObject self, JniArgumentValue* args) =>
                (JniObjectReference)members.Call(self ?? throw new ArgumentNullException(nameof(self)), encodedMember, Args(encodedMember, args));
            public bool InvokeNonvirtualBooleanMethod(string encodedMember, IJavaObject self, JniArgumentValue* args) =>
                (bool)members.Call(self ?? throw new ArgumentNullException(nameof(self)), encodedMember, Args(encodedMember, args));
            public long InvokeNonvirtualInt64Method(string encodedMember, IJavaObject self, JniArgumentValue* args) =>
                (long)members.Call(self ?? throw new ArgumentNullException(nameof(self)), encodedMember, Args(encodedMember, args));
            public void InvokeNonvirtualVoidMethod(string encodedMember, IJavaObject self, JniArgumentValue* args) =>
                members.Call(self ?? throw new ArgumentNullException(nameof(self)), encodedMember, Args(encodedMember, args));

            public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* args) =>
                new JniObjectReference(JavaVM.NewRef(JavaVM.CreateInstance(members.JniPeerTypeName, declaringType, constructorSignature,
                    Args(constructorSignature, args))));

            public void FinishCreateInstance(string constructorSignature, IJavaObject self, JniArgumentValue* args)
            {
            }
        }

        public sealed unsafe class JniStaticMethods
        {
            readonly JniPeerMembers members;

            internal JniStaticMethods(JniPeerMembers members)
            {
                this.members = members;
            }

            public JniObjectReference InvokeObjectMethod(string encodedMember, JniArgumentValue* args) =>
                (JniObjectReference)members.Call(null, encodedMember, JniInstanceMethods.Args(encodedMember, args));
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Connector = connector;
        }

        public string Name { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    public struct JValue
    {
        internal readonly Java.Interop.JniArgumentValue Value;

        public JValue(IntPtr value)
        {
            Value = new Java.Interop.JniArgumentValue(value);
        }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Hands back the delegate unchanged, unlike Xamarin.Android, which wraps it to handle
        /// managed exceptions raised across the JNI boundary.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public static class JavaList<T>
    {
        public static IList<T> FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            var list = (IList)Java.Interop.JavaVM.Deref(handle);
            return list?.Cast<object>()
                .Select(e => (T)Java.Interop.JavaVM.Peer(Java.Interop.JavaVM.NewRef(e), typeof(T), JniHandleOwnership.DoNotTransfer))
                .ToList();
        }
    }

    public static unsafe class JNIEnv
    {
        public static IntPtr NewString(string text) => Java.Interop.JavaVM.NewRef(text);
        /// <summary>
        /// Only string handles are dropped, so a local reference to any other object stays valid in
        /// this stub, unlike JNI, where DeleteLocalRef frees it.
        /// </summary>
        public static void DeleteLocalRef(IntPtr handle) => Java.Interop.JavaVM.DeleteString(handle);
        /// <summary>
        /// Returns the same handle, unlike JNI, which makes a separate global reference that
        /// DeleteGlobalRef later frees; DeleteGlobalRef is empty in this stub.
        /// </summary>
        public static IntPtr NewGlobalRef(IntPtr handle) => handle;
        public static void DeleteGlobalRef(IntPtr handle)
        {
        }

        public static string GetString(IntPtr handle, JniHandleOwnership transfer)
        {
            var text = (string)Java.Interop.JavaVM.Deref(handle);
            if (transfer != JniHandleOwnership.DoNotTransfer)
            {
                DeleteLocalRef(handle);
            }
            return text;
        }

        public static bool IsInstanceOf(IntPtr handle, IntPtr cls) => Java.Interop.JavaVM.IsInstanceOf(handle, cls);
        public static string GetClassNameFromInstance(IntPtr handle) => Java.Interop.JavaVM.ClassName(handle).Replace('/', '.');
        public static IntPtr GetObjectClass(IntPtr handle) => Java.Interop.JavaVM.GetObjectClass(handle);
        /// <summary>
        /// Ignores the class and never fails: each call adds a new id, and a missing method shows
        /// up only when CallVoidMethod runs it. JNI's GetMethodID instead looks the method up on
        /// the class and throws NoSuchMethodError at once.
        /// </summary>
        public static IntPtr GetMethodID(IntPtr cls, string name, string signature) => Java.Interop.JavaVM.MethodId(name, signature);

        public static void CallVoidMethod(IntPtr handle, IntPtr methodId, JValue* args)
        {
            var member = Java.Interop.JavaVM.MethodOf(methodId);
            var count = Java.Interop.JavaVM.ParameterTypes(member.Substring(member.IndexOf('('))).Count;
            var values = new Java.Interop.JniArgumentValue[count];
            for (int i = 0; i < count; i++) values[i] = args[i].Value;
            Java.Interop.JavaVM.Invoke(handle, IntPtr.Zero, null, member, values);
        }

        /// <summary>Starts the Java object of a managed class (an Android callable wrapper): the managed peer becomes it.</summary>
        public static IntPtr StartCreateInstance(string jniClassName, string signature) => Java.Interop.JavaVM.NewPending();

        public static void FinishCreateInstance(IntPtr handle, string signature)
        {
        }
    }
}

namespace Java.Lang
{
    using Android.Runtime;

    public class Object : IJavaObject
    {
        IntPtr handle;

        public Object()
        {
            handle = Java.Interop.JavaVM.Register(this);
        }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
            {
                SetHandle(handle, transfer);
            }
        }

        public IntPtr Handle => handle;

        public virtual Java.Interop.JniPeerMembers JniPeerMembers => null;
        protected virtual IntPtr ThresholdClass => IntPtr.Zero;
        protected virtual System.Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            handle = value;
            Java.Interop.JavaVM.Bind(value, this);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
            (T)Java.Interop.JavaVM.Peer(handle, typeof(T), transfer);

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject =>
            GetObject<T>(handle, transfer);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing here, unlike Xamarin.Android, where Java.Lang.Object's Dispose releases the
        /// object's JNI reference and the handle is no longer valid afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception inner) : base(message, inner)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public sealed class Integer : Object
    {
        readonly int value;
        public Integer(int value) { this.value = value; }
        public int IntValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Long : Object
    {
        readonly long value;
        public Long(long value) { this.value = value; }
        public long LongValue() => value;
        public override string ToString() => value.ToString();
    }

    public sealed class Float : Object
    {
        readonly float value;
        public Float(float value) { this.value = value; }
        public float FloatValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Double : Object
    {
        readonly double value;
        public Double(double value) { this.value = value; }
        public double DoubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public sealed class Boolean : Object
    {
        readonly bool value;
        public Boolean(bool value) { this.value = value; }
        public bool BooleanValue() => value;
        public override string ToString() => value ? "true" : "false";
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }
        /// <summary>
        /// GetFullPath also resolves . and .. segments, unlike Java's getAbsolutePath, which leaves
        /// them as they are; in Java only getCanonicalPath resolves them.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Delete()
        {
            // Only files are deleted here, unlike Java's File.delete, which also removes an empty
            // directory and returns true.
            if (!System.IO.File.Exists(Path))
            {
                return false;
            }
            System.IO.File.Delete(Path);
            return true;
        }

        /// <summary>
        /// Changes no permission and only reports whether the file exists, unlike Java's
        /// setReadable, which sets the read permission and returns whether that succeeded.
        /// </summary>
        public bool SetReadable(bool readable) => System.IO.File.Exists(Path);

        public void DeleteOnExit() => AppDomain.CurrentDomain.ProcessExit += (sender, e) => Delete();
    }
}
