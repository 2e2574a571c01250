// A stand-in for the Unity engine, written for this project: the built-in components and assets
// that src/ and the example use. Nothing is drawn: they hold the state that a renderer would show.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The size is ignored here, unlike Unity, where a Texture2D keeps its width and height.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    /// <summary>
    /// Colours and textures by property name; color is "_Color".
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Vector2 mainTextureOffset;

        public Material() { }

        public Material(Material source)
        {
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            mainTextureOffset = source.mainTextureOffset;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : default;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out var t) ? t : null;
        public bool HasProperty(string property) => colors.ContainsKey(property) || textures.ContainsKey(property);
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        internal override Component Copy() => new Renderer { material = new Material(material) };
    }

    public class AnimationClip : Object { }

    public class AnimationState
    {
        public float speed = 1;
    }

    public class Animation : Component
    {
        private Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        private string playing;

        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;

        public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState();
        public bool IsPlaying(string name) => playing == name;
        public void Play(string animation) => playing = animation;
        /// <summary>
        /// Switches at once in this stub, unlike Unity, where CrossFade blends into the clip over a
        /// fade time.
        /// </summary>
        public void CrossFade(string animation) => playing = animation;
        public void Stop() => playing = null;

        internal override Component Copy()
        {
            var copy = new Animation { playing = playing };
            foreach (var s in states)
                copy.states[s.Key] = new AnimationState { speed = s.Value.speed };
            return copy;
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit;
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first camera in the scene tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.Scene())
                    if (go.tag == "MainCamera" && go.GetComponent<Camera>() != null)
                        return go.GetComponent<Camera>();
                return null;
            }
        }
    }
}
