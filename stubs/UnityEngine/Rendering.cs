// Part of the stand-in for the Unity engine: renderers and materials as property stores, cameras with real projections, canvases, textures, sprites, text meshes, settings, Screen, and the video types.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives back a shader in this stub: an unknown name makes a new one and caches
        /// it, unlike Unity, where Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!s_shaders.TryGetValue(name, out Shader shader)) s_shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    // Holds the values set on it; a property never set reads as the type's default.
    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.m_properties) m_properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        T Get<T>(string name) => m_properties.TryGetValue(name, out object v) && v is T t ? t : default;

        public void SetColor(string name, Color value) => m_properties[name] = value;
        public Color GetColor(string name) => Get<Color>(name);
        public void SetFloat(string name, float value) => m_properties[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        // Integers are stored as floats, as Unity does.
        public void SetInt(string name, int value) => SetFloat(name, value);
        public void SetVector(string name, Vector4 value) => m_properties[name] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => m_properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name);
    }

    // Not rebuilt: the renderer keeps its materials. Reading material or materials gives this renderer its own
    // copies the first time, as Unity does; the shared ones are left alone.
    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];
        [NonSerialized] readonly HashSet<Material> m_owned = new HashSet<Material>();


        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set
            {
                if (m_materials.Length == 0) m_materials = new Material[1];
                m_materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++)
                    if (m_materials[i] != null) Own(i);
                return (Material[])m_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                foreach (Material m in m_materials)
                    if (m != null) m_owned.Add(m);
            }
        }

        Material Own(int index)
        {
            Material m = m_materials[index];
            if (m_owned.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            m_owned.Add(copy);
            return m_materials[index] = copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// The rect and pivot are ignored in this stub, which keeps only the texture and its name,
        /// unlike Unity, whose sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, name = texture != null ? texture.name : "" };
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class TextMesh : Component
    {
        string m_text = "";

        // Raised when a text mesh's text changes (the host prints what a player would read).
        public static event Action<TextMesh, string> TextChanged;

        public string text
        {
            get => m_text;
            set
            {
                if (m_text == value) return;
                m_text = value;
                TextChanged?.Invoke(this, value);
            }
        }
    }

    // Projections are computed from the camera's transform, orthographic or perspective; a projection matrix
    // that is set replaces the computed one.
    public sealed class Camera : Behaviour
    {
        Matrix4x4? m_projection;

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// Always the full screen in this stub, unlike Unity, where the pixel size follows the
        /// camera's viewport rect and its target texture.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // The first enabled camera tagged MainCamera, active in the scene.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (!go.CompareTag("MainCamera") || !go.activeInHierarchy) continue;
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled) return camera;
                }
                return null;
            }
        }

        public Matrix4x4 projectionMatrix
        {
            get => m_projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => m_projection = value;
        }

        // Camera space looks down -z, as OpenGL's does.
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w == 0f ? 1f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size of 1080 by 1920 in this stub, unlike Unity, which reports the real
        /// screen or window size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    // Nothing is drawn.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    // No video is played.
    public sealed class VideoPlayer : Behaviour { }
}
