// Stand-in for Android.Content.ISharedPreferences / ISharedPreferencesEditor, FileCreationMode and
// Context.GetSharedPreferences (Xamarin.Android): each preferences file is kept as XML in
// <app data folder>/shared_prefs/<name>.xml, as Android keeps it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	public enum FileCreationMode
	{
		Private = 0,
		WorldReadable = 1,
		WorldWriteable = 2,
		Append = 32768,
		MultiProcess = 4,
	}

	public partial interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		string GetString(string key, string defValue);
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
	}

	public partial interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	public abstract partial class Context
	{
		static readonly Dictionary<string, SharedPreferencesFile> preferences = new Dictionary<string, SharedPreferencesFile>();

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs", name + ".xml");
			lock (preferences)
			{
				if (!preferences.TryGetValue(path, out var file))
				{
					file = new SharedPreferencesFile(path);
					preferences[path] = file;
				}
				return file;
			}
		}
	}

	sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public SharedPreferencesFile(string path)
		{
			this.path = path;
			if (File.Exists(path))
				foreach (var e in XDocument.Load(path).Root.Elements("string"))
					values[(string)e.Attribute("name")] = e.Value;
		}

		public string GetString(string key, string defValue)
		{
			lock (values)
				return values.TryGetValue(key, out var v) ? v : defValue;
		}

		public bool Contains(string key)
		{
			lock (values)
				return values.ContainsKey(key);
		}

		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Write(Dictionary<string, string> puts, HashSet<string> removes, bool clear)
		{
			lock (values)
			{
				if (clear)
					values.Clear();
				foreach (var key in removes)
					values.Remove(key);
				foreach (var put in puts)
					values[put.Key] = put.Value;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				new XDocument(new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(path);
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferencesFile file;
			readonly Dictionary<string, string> puts = new Dictionary<string, string>();
			readonly HashSet<string> removes = new HashSet<string>();
			bool clear;

			public Editor(SharedPreferencesFile file)
			{
				this.file = file;
			}

			public ISharedPreferencesEditor PutString(string key, string value)
			{
				puts[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Remove(string key)
			{
				removes.Add(key);
				puts.Remove(key);
				return this;
			}

			public ISharedPreferencesEditor Clear()
			{
				clear = true;
				return this;
			}

			public bool Commit()
			{
				file.Write(puts, removes, clear);
				return true;
			}

			public void Apply() => Commit();
		}
	}
}
