/*
 * Stand-in for the Unity engine's rendering, physics and audio components, written from how the
 * plug-in and its host call them. Nothing is drawn or simulated: shaders are a name and a property
 * list, materials hold the values of their shader's properties, components hold their settings.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> Known = new Dictionary<string, Shader>();
        string[] _properties;

        /// <summary>The host's way to make a shader: its name and its property names.</summary>
        public static Shader Create(string name, params string[] properties)
        {
            var s = new Shader { name = name, _properties = properties };
            Known[name] = s;
            return s;
        }

        /// <summary>
        /// This stub finds only shaders registered through Create, whereas Unity's Shader.Find
        /// looks among the shaders available to the player; both give null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => Known.TryGetValue(name, out var s) ? s : null;
        public int GetPropertyCount() => _properties.Length;
        public string GetPropertyName(int index) => _properties[index];
    }

    public class Texture : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            _floats = new Dictionary<string, float>(source._floats);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public bool HasProperty(string property)
        {
            if (shader == null) return false;
            for (int i = 0; i < shader.GetPropertyCount(); i++)
                if (shader.GetPropertyName(i) == property) return true;
            return false;
        }

        public void SetColor(string property, Color value) { if (HasProperty(property)) _colors[property] = value; }
        public Color GetColor(string property) => _colors.TryGetValue(property, out var c) ? c : default(Color);
        public void SetFloat(string property, float value) { if (HasProperty(property)) _floats[property] = value; }
        public float GetFloat(string property) => _floats.TryGetValue(property, out var f) ? f : 0f;
        public void SetTexture(string property, Texture value) { if (HasProperty(property)) _textures[property] = value; }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = (Material[])value.Clone();
        }

        public Material sharedMaterial => _materials.Length > 0 ? _materials[0] : null;
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
    }

    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
    }
}
