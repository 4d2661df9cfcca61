// Stand-in part of Mono.Android's resource system: finds the app's generated Resource class and its Resources/ and Assets/ folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Android.Content.Res
{
	public static class AppResources
	{
		static Type resourceClass;
		static string folder;
		static readonly ConcurrentDictionary<string, Dictionary<int, string>> namesByValue = new ConcurrentDictionary<string, Dictionary<int, string>> ();
		static readonly ConcurrentDictionary<string, int> generatedIds = new ConcurrentDictionary<string, int> ();
		static int nextGeneratedId = 0x7f300000;

		/// <summary>
		/// The class named Resource in the assembly that holds the class marked [Application]
		/// (found among the loaded assemblies the first time it is needed); may be set instead.
		/// </summary>
		public static Type ResourceClass {
			get { return resourceClass ?? (resourceClass = FindResourceClass ()); }
			set { resourceClass = value; namesByValue.Clear (); }
		}

		/// <summary>The folder holding the app's Resources/ and Assets/: the app assembly's folder unless set.</summary>
		public static string Folder {
			get {
				if (folder != null)
					return folder;
				var type = ResourceClass;
				var location = type?.Assembly.Location;
				return string.IsNullOrEmpty (location) ? AppContext.BaseDirectory : Path.GetDirectoryName (location);
			}
			set { folder = value; }
		}

		/// <summary>Name of the Resource.Layout field with that value, or null.</summary>
		public static string LayoutName (int id) => FieldName ("Layout", id);

		/// <summary>Name of the Resource.Id field with that value ("list"/"empty" for the framework's), or null.</summary>
		public static string IdName (int id)
		{
			if (id == Android.Resource.Id.List)
				return "list";
			if (id == Android.Resource.Id.Empty)
				return "empty";
			var name = FieldName ("Id", id);
			if (name != null)
				return name;
			foreach (var pair in generatedIds)
				if (pair.Value == id)
					return pair.Key;
			return null;
		}

		/// <summary>Name of the Resource.Drawable field with that value ("android:..." for the framework's), or null.</summary>
		public static string DrawableName (int id)
		{
			if (id == Android.Resource.Drawable.IcMenuGallery)
				return "android:ic_menu_gallery";
			if (id == Android.Resource.Drawable.IcMenuReportImage)
				return "android:ic_menu_report_image";
			return FieldName ("Drawable", id);
		}

		/// <summary>The id a layout's "@+id/name" gets: the Resource.Id field's value ("list"/"empty" the framework's).</summary>
		public static int IdValue (string name)
		{
			if (name == "list")
				return Android.Resource.Id.List;
			if (name == "empty")
				return Android.Resource.Id.Empty;
			var value = FieldValue ("Id", name);
			if (value.HasValue)
				return value.Value;
			// A name the Resource class lacks still gets an id of its own, as aapt would give it.
			return generatedIds.GetOrAdd (name, _ => System.Threading.Interlocked.Increment (ref nextGeneratedId));
		}

		/// <summary>The string resource with that id, read from Resources/values.</summary>
		public static string GetString (int id)
		{
			var name = FieldName ("String", id);
			if (name == null)
				throw new KeyNotFoundException ("No string resource has the id " + id + ".");
			return ResourceValues.GetString (name);
		}

		/// <summary>Value of Resource.&lt;kind&gt;.&lt;name&gt;, or null.</summary>
		internal static int? FieldValue (string kind, string name)
		{
			var nested = ResourceClass?.GetNestedType (kind, BindingFlags.Public);
			var field = nested?.GetField (name, BindingFlags.Public | BindingFlags.Static);
			if (field == null || field.FieldType != typeof (int))
				return null;
			return (int)field.GetValue (null);
		}

		internal static string FieldName (string kind, int value)
		{
			var type = ResourceClass;
			if (type == null)
				return null;
			var map = namesByValue.GetOrAdd (kind, k => {
				var result = new Dictionary<int, string> ();
				var nested = type.GetNestedType (k, BindingFlags.Public);
				if (nested != null)
					foreach (var field in nested.GetFields (BindingFlags.Public | BindingFlags.Static))
						if (field.FieldType == typeof (int))
							result.TryAdd ((int)field.GetValue (null), field.Name);
				return result;
			});
			return map.TryGetValue (value, out var name) ? name : null;
		}

		static Type FindResourceClass ()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies ()) {
				if (assembly.IsDynamic || !assembly.GetReferencedAssemblies ().Any (a => a.Name == "Mono.Android"))
					continue;
				Type[] types;
				try {
					types = assembly.GetTypes ();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types.Where (t => t != null).ToArray ();
				}
				var app = types.FirstOrDefault (t => t.GetCustomAttributesData ().Any (a => a.AttributeType.FullName == "Android.App.ApplicationAttribute"));
				if (app == null)
					continue;
				var candidates = types.Where (t => t.Name == "Resource" && !t.IsNested).ToList ();
				return candidates.FirstOrDefault (t => t.Namespace == app.Namespace) ?? candidates.FirstOrDefault ();
			}
			return null;
		}
	}
}
