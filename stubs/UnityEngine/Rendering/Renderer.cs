// Stand-in for Unity's Renderer, SpriteRenderer, MeshRenderer, Material and Shader: not the engine; only what the game calls.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingLayerID;
        public int sortingOrder;
        Material shared;
        [System.NonSerialized] bool ownsMaterial; // a clone shares the material until it asks for its own

        // As in Unity, the first read makes this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    shared = shared != null ? new Material(shared) : new Material((Shader)null);
                    ownsMaterial = true;
                }
                return shared;
            }
            set { shared = value; ownsMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        // Every built-in shader name is taken as found.
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;

        public Material(Shader shader) { name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            color = source.color; mainTexture = source.mainTexture;
            name = source.name + " (Instance)";
        }
    }
}
