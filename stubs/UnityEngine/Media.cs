// Stand-in for the Unity engine's art assets. Art isn't shipped: each is a blank placeholder.
namespace UnityEngine
{
    public abstract class Texture : Object
    {
        public virtual int width { get; set; } = 2;
        public virtual int height { get; set; } = 2;
    }
    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture?.name ?? "" };
    }
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }
    public class Font : Object { }
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }
    public class AnimationClip : Object
    {
        public float length { get; internal set; } = 1f;
    }
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];
    }
}
