// Stand-in for the game engine's rendering, animation and audio API: Camera, renderers, materials,
// meshes, textures, sprites, Animator parameters and audio sources. Nothing is drawn or played;
// played clips are recorded in EngineHost.Heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		/// <summary>
		/// The aspect is a fixed default here and is never derived from a screen size, as Unity's
		/// camera aspect is.
		/// </summary>
		public float aspect { get; set; } = 9f / 16f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;

		// First enabled camera tagged "MainCamera" on an active object.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in EngineHost.ActiveObjects())
					if (go.tag == "MainCamera")
						foreach (Component c in go.components)
							if (c is Camera cam && cam.enabled) return cam;
				return null;
			}
		}

		// Perspective projection; the camera looks along its +z.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = 2f * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			return new Vector3(0.5f + local.x / local.z / (h * aspect), 0.5f + local.y / local.z / h, local.z);
		}
	}

	public class Renderer : Component
	{
		Material mat;
		bool instanced;
		public bool enabled { get; set; } = true;

		// The renderer's own copy of its shared material, made on first access.
		public Material material
		{
			get
			{
				if (!instanced)
				{
					mat = mat == null ? new Material((Shader)null) { name = "Default-Material (Instance)" } : new Material(mat) { name = mat.name + " (Instance)" };
					instanced = true;
				}
				return mat;
			}
			set { mat = value; instanced = true; }
		}
		public Material sharedMaterial { get => mat; set { mat = value; instanced = false; } }
		/// <summary>
		/// Only one material slot exists, so a renderer holds a single material and any array
		/// elements after the first are dropped, unlike Unity's multi-material renderers.
		/// </summary>
		public Material[] materials { get => new[] { material }; set => material = value.Length > 0 ? value[0] : null; }
		public Material[] sharedMaterials { get => new[] { mat }; set => sharedMaterial = value.Length > 0 ? value[0] : null; }

		internal override void CopyOwnData() { if (instanced && mat != null) mat = new Material(mat); }
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		Mesh mesh_;
		bool instanced;
		// The filter's own copy of its shared mesh, made on first access.
		public Mesh mesh
		{
			get
			{
				if (!instanced)
				{
					mesh_ = mesh_ == null ? new Mesh() : new Mesh(mesh_);
					instanced = true;
				}
				return mesh_;
			}
			set { mesh_ = value; instanced = true; }
		}
		public Mesh sharedMesh { get => mesh_; set { mesh_ = value; instanced = false; } }
		internal override void CopyOwnData() { if (instanced && mesh_ != null) mesh_ = new Mesh(mesh_); }
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };

		public Mesh() { }
		internal Mesh(Mesh m)
		{
			name = m.name + " Instance";
			verts = (Vector3[])m.verts.Clone();
			norms = (Vector3[])m.norms.Clone();
			subMeshes = m.subMeshes.ConvertAll(t => (int[])t.Clone());
		}

		// Arrays are copies, as in the engine.
		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
		public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
		public int[] triangles
		{
			get { var all = new List<int>(); foreach (int[] t in subMeshes) all.AddRange(t); return all.ToArray(); }
			set { subMeshes = new List<int[]> { (int[])value.Clone() }; }
		}
		public int subMeshCount
		{
			get => subMeshes.Count;
			set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 1 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); }
		}
		public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();
		public void SetTriangles(int[] triangles, int submesh)
		{
			while (subMeshes.Count <= submesh) subMeshes.Add(new int[0]);
			subMeshes[submesh] = (int[])triangles.Clone();
		}
	}

	public sealed class Shader : Object
	{
		Shader(string name) { this.name = name; }
		/// <summary>
		/// Every name yields a new shader, so Find never returns null, unlike Unity, which returns
		/// null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) => new Shader(name);
	}

	// Named colour, float and texture properties; "_Color" starts white.
	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color> { ["_Color"] = Color.white };
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			CopyPropertiesFromMaterial(source);
		}

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color GetColor(string n) => colors.TryGetValue(n, out Color c) ? c : new Color(0, 0, 0, 0);
		public void SetColor(string n, Color c) { colors[n] = c; }
		public float GetFloat(string n) => floats.TryGetValue(n, out float f) ? f : 0f;
		public void SetFloat(string n, float f) { floats[n] = f; }
		public Texture GetTexture(string n) => textures.TryGetValue(n, out Texture t) ? t : null;
		public void SetTexture(string n, Texture t) { textures[n] = t; }
		public bool HasProperty(string n) => colors.ContainsKey(n) || floats.ContainsKey(n) || textures.ContainsKey(n);

		public void CopyPropertiesFromMaterial(Material m)
		{
			colors = new Dictionary<string, Color>(m.colors);
			floats = new Dictionary<string, float>(m.floats);
			textures = new Dictionary<string, Texture>(m.textures);
		}

		// Colours and floats of both materials, interpolated (t clamped to 0..1).
		public void Lerp(Material start, Material end, float t)
		{
			t = Mathf.Clamp01(t);
			var cs = new Dictionary<string, Color>(colors);
			foreach (string k in Keys(start.colors, end.colors))
			{
				Color a = start.colors.TryGetValue(k, out Color ca) ? ca : end.colors[k];
				Color b = end.colors.TryGetValue(k, out Color cb) ? cb : a;
				cs[k] = Color.LerpUnclamped(a, b, t);
			}
			var fs = new Dictionary<string, float>(floats);
			foreach (string k in Keys(start.floats, end.floats))
			{
				float a = start.floats.TryGetValue(k, out float fa) ? fa : end.floats[k];
				float b = end.floats.TryGetValue(k, out float fb) ? fb : a;
				fs[k] = a + (b - a) * t;
			}
			colors = cs;
			floats = fs;
		}

		static IEnumerable<string> Keys<T>(Dictionary<string, T> a, Dictionary<string, T> b)
		{
			var set = new HashSet<string>(a.Keys);
			set.UnionWith(b.Keys);
			return set;
		}
	}

	public class Texture : Object { }
	public class Texture2D : Texture
	{
		public int width { get; }
		public int height { get; }
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public sealed class Sprite : Object
	{
		public Sprite(string name) { this.name = name; }
		public static Sprite Create(string name) => new Sprite(name);
	}

	public class Animator : Behaviour
	{
		Dictionary<string, int> ints = new Dictionary<string, int>();
		public void SetInteger(string name, int value) { ints[name] = value; }
		public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
		internal override void CopyOwnData() { ints = new Dictionary<string, int>(ints); }
	}

	public sealed class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	// Playing records the clip's name in EngineHost.Heard unless muted.
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public float pitch { get; set; } = 1f;
		public void Play() { Hear(clip); }
		public void PlayOneShot(AudioClip c) { Hear(c); }
		public void PlayOneShot(AudioClip c, float volumeScale) { Hear(c); }
		/// <summary>
		/// Stop does nothing here, and names already added to EngineHost.Heard stay recorded.
		/// </summary>
		public void Stop() { }
		void Hear(AudioClip c) { if (c != null && !mute) EngineHost.Heard.Add(c.name); }
	}
}
