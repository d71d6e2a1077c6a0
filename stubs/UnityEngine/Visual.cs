// Stand-in for UnityEngine (engine): rendering, meshes, textures, audio, animation, particles, text, lights.
// Plain: they keep what is set on them, do nothing else, never throw and never hand back null where code dereferences.
using System;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		/// <summary>
		/// Always returns a new shader carrying the given name, whereas Unity returns null for a
		/// name it cannot find.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Vector2 mainTextureOffset = Vector2.zero;
		public Material(Shader shader) { this.shader = shader; name = "Material"; }
		public Material(Material source)
		{
			shader = source.shader; color = source.color; mainTextureOffset = source.mainTextureOffset; name = source.name;
		}
	}

	public class Renderer : Component
	{
		Material m_shared;
		[NonSerialized] Material m_instance;
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		// like Unity, `material` is this renderer's own copy (clones do not share it)
		public Material material
		{
			get
			{
				if (m_instance == null) {
					if (m_shared == null) m_shared = m_instance = new Material(Shader.Find("Diffuse"));
					else m_instance = new Material(m_shared);
				}
				return m_instance;
			}
			set { m_shared = value; m_instance = value; }
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class TrailRenderer : Renderer
	{
		public float time = 5f;
	}

	public class Texture : Object
	{
	}

	public sealed class Texture2D : Texture
	{
		readonly int m_w, m_h;
		readonly Color[] m_pixels;
		public Texture2D(int width, int height)
		{
			m_w = Math.Max(1, width);
			m_h = Math.Max(1, height);
			m_pixels = new Color[m_w * m_h];
		}
		public int width { get { return m_w; } }
		public int height { get { return m_h; } }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_w && y < m_h) m_pixels[y * m_w + x] = color; }
		public void Apply() { }
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
		public int vertexCount { get { return m_vertices.Length; } }
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;
		public Mesh mesh { get { return m_mesh ?? (m_mesh = new Mesh()); } set { m_mesh = value; } }
	}

	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_playing;
		public float volume = 1f;
		public bool mute;
		public bool isPlaying { get { return m_playing; } }
		public void Play() { m_playing = true; }
		public void Pause() { m_playing = false; }
		public void Stop() { m_playing = false; }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}


	public sealed class Animation : Behaviour
	{
		/// <summary>
		/// Always false here, even right after Play, while Unity reports true while a clip is
		/// running.
		/// </summary>
		public bool isPlaying { get { return false; } }
		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
		public void CrossFade(string animation, float fadeLength) { }
		public void Stop() { }
	}

	public sealed class Animator : Behaviour
	{
		/// <summary>
		/// Gives .NET string hash codes, so the numbers differ from the fixed hashes Unity produces
		/// for the same names.
		/// </summary>
		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
		public void Play(int stateNameHash) { }
		public void SetTrigger(string name) { }
		public void SetTrigger(int id) { }
	}

	public sealed class ParticleSystem : Component
	{
		bool m_playing;
		public Color startColor = Color.white;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSpeed = 5f;
		public bool isPlaying { get { return m_playing; } }
		public void Play() { m_playing = true; }
		public void Stop() { m_playing = false; }
		public void Simulate(float t) { }
	}

	public sealed class ParticleEmitter : Component
	{
		public bool emit = true;
	}

	public sealed class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public float characterSize = 1f;
	}

	public sealed class GUIText : Behaviour
	{
		public string text = "";
		public Color color = Color.white;
		public int fontSize;
		public FontStyle fontStyle;
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
	}
}
