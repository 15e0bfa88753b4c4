// Stand-in for the Unity engine: the art assets with no topic of their own (Font, Material). Art isn't
// shipped: each is a blank placeholder.
namespace UnityEngine
{
    public class Font : Object { }

    public class Material : Object
    {
        [SerializeField] internal Color m_Color = Color.white;
        internal Material() { }
        public Color color { get => m_Color; set => m_Color = value; }
    }
}
