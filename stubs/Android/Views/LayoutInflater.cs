// Stand-in for Android.Views.LayoutInflater of Mono.Android: builds stand-in view trees from the app's Resources/layout/<name>.axml.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Webkit;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		LayoutInflater (Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public static LayoutInflater From (Context context)
		{
			return new LayoutInflater (context);
		}

		public View Inflate (int resource, ViewGroup root)
		{
			return Inflate (resource, root, root != null);
		}

		/// <summary>
		/// The layout's tree of views. With a root and attachToRoot the tree is added to root and root
		/// is returned; otherwise the tree's own top view is returned.
		/// </summary>
		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			var top = LoadLayout (resource);
			if (top.Name.LocalName == "merge") {
				if (root == null || !attachToRoot)
					throw new InvalidOperationException ("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				InflateChildren (top, root);
				return root;
			}
			var view = CreateView (top);
			if (view is ViewGroup group)
				InflateChildren (top, group);
			else if (top.HasElements)
				throw new InvalidOperationException (top.Name.LocalName + " cannot hold child views.");
			if (root != null && attachToRoot) {
				root.AddView (view);
				return root;
			}
			return view;
		}

		static XElement LoadLayout (int resource)
		{
			var name = AppResources.LayoutName (resource);
			if (name == null)
				throw new FileNotFoundException ("No layout resource has the id " + resource + ".");
			// Layouts are read as XML text from the app's folder on each call, while Android reads
			// them compiled from the package.
			var dir = Path.Combine (AppResources.Folder, "Resources", "layout");
			string path = null;
			if (Directory.Exists (dir)) {
				var files = Directory.GetFiles (dir);
				path = files.FirstOrDefault (f => Path.GetFileNameWithoutExtension (f) == name)
					?? files.FirstOrDefault (f => string.Equals (Path.GetFileNameWithoutExtension (f), name, StringComparison.OrdinalIgnoreCase));
			}
			if (path == null)
				throw new FileNotFoundException ("The layout " + name + " is missing from " + dir + ".", Path.Combine (dir, name + ".axml"));
			return XDocument.Load (path).Root;
		}

		void InflateChildren (XElement element, ViewGroup parent)
		{
			foreach (var child in element.Elements ()) {
				switch (child.Name.LocalName) {
				// This stub skips requestFocus, while Android's inflater makes the parent request
				// focus.
				case "requestFocus":
					continue;
				case "include":
					Include (child, parent);
					continue;
				}
				var view = CreateView (child);
				if (view is ViewGroup group)
					InflateChildren (child, group);
				else if (child.HasElements)
					throw new InvalidOperationException (child.Name.LocalName + " cannot hold child views.");
				parent.AddView (view);
			}
		}

		void Include (XElement include, ViewGroup parent)
		{
			var reference = (string)include.Attribute ("layout") ?? "";
			var name = reference.StartsWith ("@layout/", StringComparison.Ordinal) ? reference.Substring (8) : reference;
			var id = AppResources.FieldValue ("Layout", name);
			if (!id.HasValue)
				throw new FileNotFoundException ("The included layout " + reference + " is not a Resource.Layout.");
			var top = LoadLayout (id.Value);
			if (top.Name.LocalName == "merge") {
				InflateChildren (top, parent);
				return;
			}
			var view = CreateView (top);
			if (view is ViewGroup group)
				InflateChildren (top, group);
			// The include's own id and visibility win over the included layout's.
			ApplyId (view, (string)include.Attribute (AndroidNs + "id"));
			ApplyVisibility (view, (string)include.Attribute (AndroidNs + "visibility"));
			parent.AddView (view);
		}

		/// <summary>
		/// Only the attributes read below are applied and every other attribute in the layout is
		/// ignored, whereas Android hands them all to the view.
		/// </summary>
		View CreateView (XElement element)
		{
			var type = ResolveType (element);
			var view = Construct (type);
			string Attr (string name) => (string)element.Attribute (AndroidNs + name);

			ApplyId (view, Attr ("id"));
			ApplyVisibility (view, Attr ("visibility"));
			if (Attr ("clickable") != null)
				view.Clickable = Attr ("clickable") == "true";
			if (Attr ("contentDescription") != null)
				view.ContentDescription = Text (Attr ("contentDescription"));
			view.AlignParentRight = Attr ("layout_alignParentRight") == "true";

			if (view is TextView text) {
				if (Attr ("inputType") != null)
					text.InputType = InputTypesOf (Attr ("inputType"));
				if (Attr ("hint") != null)
					text.Hint = Text (Attr ("hint"));
				if (Attr ("text") != null)
					text.Text = Text (Attr ("text"));
			}
			if (view is ImageView image && Attr ("src") != null)
				image.SetImageResource (DrawableId (Attr ("src")));
			if (view is RatingBar rating) {
				if (Attr ("numStars") != null)
					rating.NumStars = int.Parse (Attr ("numStars"), CultureInfo.InvariantCulture);
				if (Attr ("stepSize") != null)
					rating.StepSize = float.Parse (Attr ("stepSize"), CultureInfo.InvariantCulture);
				if (Attr ("isIndicator") != null)
					rating.IsIndicator = Attr ("isIndicator") == "true";
				if (Attr ("rating") != null)
					rating.Rating = float.Parse (Attr ("rating"), CultureInfo.InvariantCulture);
			} else if (view is ProgressBar progress) {
				if (Attr ("max") != null)
					progress.Max = int.Parse (Attr ("max"), CultureInfo.InvariantCulture);
				if (Attr ("progress") != null)
					progress.Progress = int.Parse (Attr ("progress"), CultureInfo.InvariantCulture);
			}
			return view;
		}

		View Construct (Type type)
		{
			// Unlike this stub, Android's inflater calls only the (Context, IAttributeSet)
			// constructor and passes the parsed attributes; here a (Context) constructor is tried
			// first and the attributes are given as null.
			var withContext = type.GetConstructor (new[] { typeof (Context) });
			if (withContext != null)
				return (View)withContext.Invoke (new object[] { Context });
			var withAttrs = type.GetConstructor (new[] { typeof (Context), typeof (Android.Util.IAttributeSet) });
			if (withAttrs != null)
				return (View)withAttrs.Invoke (new object[] { Context, null });
			throw new InvalidOperationException ("The view class " + type.FullName + " has no (Context) constructor.");
		}

		/// <summary>The stand-in class of a tag: a widget or view of that name, a view class named in full, else a ViewGroup (with children) or a View.</summary>
		static Type ResolveType (XElement element)
		{
			var tag = element.Name.LocalName;
			if (tag == "view")
				tag = (string)element.Attribute ("class") ?? "View";
			if (tag.Contains ('.')) {
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies ()) {
					if (assembly.IsDynamic)
						continue;
					var found = assembly.GetType (tag, false, true);
					if (found != null && typeof (View).IsAssignableFrom (found) && !found.IsAbstract)
						return found;
				}
				tag = tag.Substring (tag.LastIndexOf ('.') + 1);
			}
			// These tags become other classes, and an unknown tag becomes a plain View or
			// ViewGroup, while Android builds the named class and throws InflateException when it
			// cannot.
			switch (tag) {
			case "ImageButton": tag = nameof (ImageView); break;
			case "TableLayout": tag = nameof (LinearLayout); break;
			case "ScrollView":
			case "HorizontalScrollView": tag = nameof (FrameLayout); break;
			case "CheckBox": tag = nameof (Button); break;
			}
			foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }) {
				var type = typeof (View).Assembly.GetType (ns + tag, false);
				if (type != null && typeof (View).IsAssignableFrom (type) && !type.IsAbstract)
					return type;
			}
			return element.HasElements ? typeof (ViewGroup) : typeof (View);
		}

		static void ApplyId (View view, string value)
		{
			if (string.IsNullOrEmpty (value))
				return;
			var slash = value.IndexOf ('/');
			var name = slash < 0 ? value : value.Substring (slash + 1);
			// Framework ids other than list and empty become NoId, while Android resolves every
			// framework id.
			if (value.StartsWith ("@android:id/", StringComparison.Ordinal) || value.StartsWith ("@+android:id/", StringComparison.Ordinal))
				view.Id = name == "list" ? Android.Resource.Id.List : name == "empty" ? Android.Resource.Id.Empty : View.NoId;
			else
				view.Id = AppResources.IdValue (name);
		}

		static void ApplyVisibility (View view, string value)
		{
			switch (value) {
			case "visible": view.Visibility = ViewStates.Visible; break;
			case "invisible": view.Visibility = ViewStates.Invisible; break;
			case "gone": view.Visibility = ViewStates.Gone; break;
			}
		}

		/// <summary>"@string/x" from Resources/values, else the literal as aapt reads it.</summary>
		static string Text (string value)
		{
			if (value.StartsWith ("@string/", StringComparison.Ordinal))
				return ResourceValues.GetString (value.Substring (8));
			return ResourceValues.Unescape (value);
		}

		static int DrawableId (string value)
		{
			if (value == "@android:drawable/ic_menu_gallery")
				return Android.Resource.Drawable.IcMenuGallery;
			if (value == "@android:drawable/ic_menu_report_image")
				return Android.Resource.Drawable.IcMenuReportImage;
			if (value.StartsWith ("@drawable/", StringComparison.Ordinal))
				return AppResources.FieldValue ("Drawable", value.Substring (10)) ?? 0;
			return 0;
		}

		static InputTypes InputTypesOf (string value)
		{
			int result = 0;
			// Other names add nothing here, while Android accepts many more input type names.
			foreach (var part in value.Split ('|')) {
				switch (part.Trim ()) {
				case "text": result |= 0x1; break;
				case "textCapSentences": result |= 0x4001; break;
				case "textEmailAddress": result |= 0x21; break;
				case "textPassword": result |= 0x81; break;
				case "number": result |= 0x2; break;
				}
			}
			return (InputTypes)result;
		}
	}
}
