// Stand-in for the Unity engine's materials, renderers, lights, particles, textures, screen,
// saved preferences and input enums, written for this project: plain data, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private HashSet<string> keywords = new HashSet<string>();

        // The stand-in's own start: a material whose shader has these colour properties, white.
        public Material(params string[] properties)
        {
            foreach (var property in properties)
            {
                colors[property] = Color.white;
            }
        }

        public Material(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
            name = source.name;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public bool HasProperty(string name) => colors.ContainsKey(name);
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => colors[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                if (materials.Length == 0)
                {
                    materials = new Material[1];
                }
                materials[0] = value;
            }
        }

        // A copy each way, as the engine gives.
        public Material[] sharedMaterials
        {
            get => (Material[])materials.Clone();
            set => materials = (Material[])value.Clone();
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public sealed class ParticleSystem : Component
    {
        private Color start = Color.white;

        public MainModule main => new MainModule(this);

        // Writes through to its system.
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get => new MinMaxGradient(system.start);
                set => system.start = value.color;
            }
        }

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }
        }
    }

    /// <summary>
    /// Texture2D keeps no pixels in this stub: the constructor ignores its size, and SetPixels32
    /// and Apply do nothing, whereas Unity stores the pixels and Apply uploads them.
    /// </summary>
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height)
        {
        }

        public void SetPixels32(Color32[] colors)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// Create ignores every argument and gives an empty sprite, unlike Unity, whose sprite
        /// holds the texture, rect, pivot and pixels per unit.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 × 1080 and writable here, while Unity's Screen.width and
        /// height are read-only and report the real window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => strings.TryGetValue(key, out var value) ? value : defaultValue;
        public static void SetString(string key, string value) => strings[key] = value;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshBuildSettings
    {
        public float agentRadius;
        public float agentHeight;
    }
}
