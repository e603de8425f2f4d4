// Plain stand-in for the Unity engine, not the real thing: Resources.Load reading the
// repository's Resources/ folder, and the asset types it returns.
using System;
using System.IO;

namespace UnityEngine
{
	// Loads assets by path without extension, relative to rootPath.
	public static class Resources
	{
		static string s_rootPath;

		// The Resources folder; default: walk up from the program to the first directory
		// that has a "Resources" folder next to a "Game.slnx" file.
		public static string rootPath {
			get {
				if (s_rootPath == null) {
					for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent) {
						string res = Path.Combine(d.FullName, "Resources");
						if (Directory.Exists(res) && File.Exists(Path.Combine(d.FullName, "Game.slnx"))) {
							s_rootPath = res;
							break;
						}
					}
				}
				return s_rootPath;
			}
		}

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// A ScriptableObject type needs no file. Otherwise null if no file matches.
		public static Object Load(string path, Type type)
		{
			string shortName = Path.GetFileName(path);
			if (type != null && typeof(ScriptableObject).IsAssignableFrom(type)) {
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = path;
				return so;
			}
			string file = FindFile(path);
			if (file == null) {
				return null;
			}
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (type == null || type == typeof(Object)) {
				if (ext == ".bytes" || ext == ".txt" || ext == ".csv" || ext == ".json") {
					type = typeof(TextAsset);
				} else if (ext == ".mat") {
					type = typeof(Material);
				} else if (ext == ".png") {
					type = typeof(Sprite);
				} else {
					return null;
				}
			}
			Object result;
			if (type == typeof(Sprite)) {
				result = new Sprite();
			} else if (type == typeof(Material)) {
				result = new Material();
			} else if (type == typeof(AudioClip)) {
				result = new AudioClip();
			} else if (type == typeof(TextAsset)) {
				result = new TextAsset(File.ReadAllBytes(file));
			} else {
				return null;
			}
			result.name = shortName;
			return result;
		}

		// The file whose path without extension is the given path (.meta files skipped).
		static string FindFile(string path)
		{
			string root = rootPath;
			if (root == null) {
				return null;
			}
			string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			string name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) {
				return null;
			}
			string[] files = Directory.GetFiles(dir, name + ".*");
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string f in files) {
				if (Path.GetFileNameWithoutExtension(f) == name && Path.GetExtension(f) != ".meta") {
					return f;
				}
			}
			return null;
		}
	}

	// A data asset; also the base of the game's asset classes.
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			return (ScriptableObject)Activator.CreateInstance(type, true);
		}
	}

	// Raw file contents.
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public byte[] bytes {
			get { return m_bytes; }
		}

		public string text {
			get { return System.Text.Encoding.UTF8.GetString(m_bytes); }
		}
	}

	// A blank placeholder image; only its name matters.
	public class Sprite : Object
	{
		internal Sprite()
		{
		}
	}

	// A shader holder, named.
	public class Shader : Object
	{
		internal Shader()
		{
		}

		public static Shader Find(string name)
		{
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	// A placeholder material holding a shader.
	public class Material : Object
	{
		internal Material()
		{
		}

		public Shader shader { get; set; }
	}
}
