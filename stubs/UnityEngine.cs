// Stand-in for UnityEngine, the game engine (not to be had here): only the members that the plugin,
// the start and the tests use, done simply; nothing is rendered.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;
        public string name { get; set; }
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // A deep copy with its components and children, whose Awake runs as in Unity.
        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, where Unity appends "(Clone)" to the name of an
            // instantiated object.
            GameObject copy = original.Copy(null);
            foreach (Component c in copy.GetComponentsInChildren<Component>(true)) c.Send("Awake");
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Marks the object and calls OnDestroy at once and leaves a component attached, where
            // Unity destroys at the end of the current frame and removes the component.
            obj.destroyed = true;
            (obj as Component)?.Send("OnDestroy");
        }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        public Transform transform { get; }
        public Scene scene { get; set; }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>()
            .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            component.Send("Awake");
            return component;
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { scene = scene };
            copy.transform.parent = parent;
            foreach (Component c in components.Skip(1)) copy.Attach(c.Duplicate());
            foreach (Transform child in transform.children) child.gameObject.Copy(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// MemberwiseClone copies every field, private ones included, and shares arrays with the
        /// source, whereas Unity's Instantiate copies only serialized fields and gives the copy its
        /// own arrays.
        /// </summary>
        internal Component Duplicate() => (Component)MemberwiseClone();

        // Calls a message method such as Awake or OnDestroy, as Unity does, when the type has one.
        internal void Send(string message) => GetType().GetMethod(message,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public class Texture2D : Object
    {
        public static Texture2D blackTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false, false) { name = "Black" };

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public int anisoLevel { get; set; }
        public void LoadRawTextureData(byte[] data) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static class ImageConversion
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // Takes the size from the PNG header; anything that is not a PNG is refused.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Unity's LoadImage also accepts JPG data.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(Signature)) return false;
            tex.width = BigEndian(data, 16);
            tex.height = BigEndian(data, 20);
            return true;
        }

        static int BigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType) => new Sprite { texture = texture };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties;

        public Material() => properties = new Dictionary<string, object>();

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        /// <summary>
        /// True only for names set before, whereas Unity answers from the shader's properties.
        /// </summary>
        public bool HasProperty(string property) => properties.ContainsKey(property);
        public void SetTexture(string property, Texture2D texture) => properties[property] = texture;
        public Texture2D GetTexture(string property) => properties.TryGetValue(property, out object texture) ? (Texture2D)texture : null;
        public void SetFloat(string property, float value) => properties[property] = value;
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices, normals;
        public Vector2[] uv;
        public int subMeshCount;
        public Matrix4x4[] bindposes;
        public BoneWeight[] boneWeights;
        /// <summary>
        /// These do nothing here, unlike Unity, which stores the triangles and recomputes bounds
        /// and tangents from the mesh.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { }
        public void RecalculateBounds() { }
        public void RecalculateTangents() { }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials;
        public bool allowOcclusionWhenDynamic = true;
        public Material sharedMaterial => sharedMaterials[0];
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Bounds localBounds;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// A zero vector gives NaN components here; Unity returns a zero vector when the length is
        /// tiny.
        /// </summary>
        public Vector3 normalized => this * (1f / (float)System.Math.Sqrt(x * x + y * y + z * z));
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Matrix4x4
    {
        public float m13;
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => System.Math.Abs(f);
    }

    public enum TextureFormat { RGBA32, BC7 }

    public enum SpriteMeshType { FullRect }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }
}
