// Stand-in for Mono.Android's views and widgets (Android.Views, Android.Widget, Android.Graphics):
// a tree of views with ids, visibility, child order and clicks, and a layout inflater that builds
// the widgets named in the app's Resources/layout/*.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Graphics
{
    /// <summary>
    /// Imitates Android's view tree: views hold an id, visibility, a parent and window attachment,
    /// groups keep child order and pass attachment and id lookup down to children, and the inflater
    /// builds widgets from layout XML files on disk.
    /// </summary>
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public int ToArgb() => argb;
    }
}

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
    }

    public class Display : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        sealed class WindowBinder : Java.Lang.Object, Android.OS.IBinder
        {
        }

        static readonly WindowBinder Window = new WindowBinder();

        public View(Context context)
        {
        }

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool IsAttachedToWindow { get; private set; }
        public Android.OS.IBinder WindowToken => IsAttachedToWindow ? Window : null;

        public event EventHandler Click;

        /// <summary>
        /// Drawing and layout calls are empty here, so colour, padding and layout requests have no
        /// effect, unlike Android.
        /// </summary>
        public void SetBackgroundColor(Android.Graphics.Color color) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void RequestLayout() { }
        public void Invalidate() { }

        public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || Parent.IsShown);

        /// <summary>A tap: only a view shown on screen takes it.</summary>
        public virtual bool PerformClick()
        {
            // Android runs the click listener whatever the visibility and returns false when none
            // is set; this stub refuses hidden views and returns true for any shown view.
            if (!IsShown)
            {
                return false;
            }
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        internal virtual View Find(int id) => Id == id ? this : null;

        internal virtual void Attach(bool attached)
        {
            var was = IsAttachedToWindow;
            IsAttachedToWindow = attached;
            if (was && !attached)
            {
                OnDetachedFromWindow();
            }
        }

        protected virtual void OnDetachedFromWindow()
        {
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
            }
        }

        public IReadOnlyList<View> Children => children.ToList();

        public void AddView(View child)
        {
            // Android throws when the child already has a parent; this stub adds it without that
            // check.
            children.Add(child);
            child.Parent = this;
            child.Attach(IsAttachedToWindow);
        }

        public void RemoveAllViews()
        {
            foreach (var child in children.ToList())
            {
                children.Remove(child);
                child.Parent = null;
                child.Attach(false);
            }
        }

        public void BringChildToFront(View child)
        {
            if (children.Remove(child))
            {
                children.Add(child);
            }
        }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal override void Attach(bool attached)
        {
            base.Attach(attached);
            foreach (var child in children)
            {
                child.Attach(attached);
            }
        }
    }

    /// <summary>Builds the widgets of Resources/layout/&lt;name&gt;.xml; attached to root, it adds them and returns root, else returns them.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        public LayoutInflater(Context context)
        {
            this.context = context;
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var name = Device.ResourceName("Layout", resource);
            var view = Build(XDocument.Load(Path.Combine(Device.AppDir, "Resources", "layout", name + ".xml")).Root);
            if (!attachToRoot)
            {
                return view;
            }
            root.AddView(view);
            return root;
        }

        View Build(XElement element)
        {
            // Only Android.Widget names are looked up, so a tag such as WebView, which Android
            // finds in android.webkit, throws here.
            var type = typeof(View).Assembly.GetType("Android.Widget." + element.Name.LocalName)
                       ?? throw new Java.Lang.Exception("android.view.InflateException: " + element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, context);
            var id = (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == "id");
            if (id != null)
            {
                view.Id = Device.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Build(child));
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum LayoutRules
    {
        AlignParentTop = 10,
        CenterHorizontal = 14,
    }

    public enum ToastLength
    {
        Long = 1,
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public void AddRule(LayoutRules verb)
            {
            }
        }
    }

    public class TextView : View
    {
        public enum BufferType
        {
            Normal = 0,
        }

        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public void SetText(string text, BufferType type) => Text = text;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class Switch : Button
    {
        public Switch(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }

        /// <summary>A tap flips the switch before its click is raised.</summary>
        public override bool PerformClick()
        {
            if (IsShown)
            {
                Checked = !Checked;
            }
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageResource(int resId) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Prints the text instead of showing it on screen.
        /// </summary>
        public void Show() => Device.Print("TOAST: " + text);
    }
}
