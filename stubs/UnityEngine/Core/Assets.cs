// Stand-in for Unity's asset types (ScriptableObject, TextAsset) and art (Sprite, Texture, Texture2D,
// AudioClip, Material): art is a blank placeholder that keeps only what the code reads back.
namespace UnityEngine
{
    /// <summary>
    /// A data asset; the game's data files fill its serialized fields.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T) CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(System.Type type)
        {
            return (ScriptableObject) Serialization.CreateInstance(type);
        }
    }

    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset()
        {
            _text = string.Empty;
        }

        public TextAsset(string text)
        {
            _text = text;
        }

        public string text
        {
            get { return _text; }
        }
    }

    /// <summary>
    /// A blank texture of a nominal size; it holds no pixels.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; set; } = 256;

        public virtual int height { get; set; } = 256;
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the screen into the texture: nothing is drawn, so no pixels are read.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>Uploads the pixels to the graphics card: there is none.</summary>
        public void Apply()
        {
        }
    }

    /// <summary>
    /// A blank sprite: a rect on a blank texture.
    /// </summary>
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; } = new Texture2D();

        public Rect rect { get; private set; } = new Rect(0f, 0f, 256f, 256f);

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite {texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "Sprite"};
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    /// <summary>
    /// A material that keeps its colour and main texture; nothing is drawn.
    /// </summary>
    public class Material : Object
    {
        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
            mainTexture = source.mainTexture;
            name = source.name;
        }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; } = new Texture2D();
    }
}
