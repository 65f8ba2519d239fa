// Stand-in for the Unity engine, which can't be had here: only the members that the mod, the
// example and the tests call. Objects carry components but no hierarchy. Prefabs are objects that
// are not live: no search finds them and their components don't wake until they are copied.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// The rotation is ignored in this stub, unlike Unity, which gives the copy that rotation.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return original.Copy(original.name + "(Clone)", true, position);
        }

        /// <summary>
        /// Removal takes effect at once and no OnDestroy is called, unlike Unity, which destroys at
        /// the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                GameObject.s_live.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
            }
        }

        /// <summary>
        /// Only components are searched, so asking for GameObject gives an empty array here, unlike
        /// Unity, which returns the live GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_live.SelectMany(o => o.m_components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            m_components.Add(transform);
            if (live)
            {
                s_live.Add(this);
            }
        }

        public Transform transform { get; }

        /// <summary>
        /// On a live object the new component wakes at once.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            // Only Awake runs, unlike Unity, which also calls OnEnable at once and Start before
            // the component's first Update.
            T component = new T { gameObject = this };
            m_components.Add(component);
            if (s_live.Contains(this))
            {
                component.Call("Awake");
            }

            return component;
        }

        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Copies every component. A live copy's components then wake, in order.
        /// </summary>
        internal GameObject Copy(string name, bool live, Vector3 position = default)
        {
            GameObject copy = new GameObject(name, live);
            copy.transform.position = position;
            foreach (Component component in m_components.Skip(1))
            {
                // MemberwiseClone leaves reference fields such as lists shared with the original,
                // unlike Unity's Instantiate, which gives the copy its own copies of serialized
                // fields.
                Component part = component.Clone();
                part.gameObject = copy;
                copy.m_components.Add(part);
            }

            if (live)
            {
                copy.m_components.ForEach(c => c.Call("Awake"));
            }

            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        // There is no hierarchy: the parent and the children are the object itself.
        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.m_components.OfType<T>().ToArray();
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Stand-in only: runs one frame of the given length, calling Update on every live
        /// behaviour.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.time += seconds;
            foreach (MonoBehaviour behaviour in FindObjectsOfType<MonoBehaviour>())
            {
                behaviour.Call("Update");
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    /// <summary>
    /// A point at its object's position.
    /// </summary>
    public class Collider : Component
    {
    }

    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => Vector3.Distance(c.transform.position, position) <= radius).ToArray();
        }
    }

    public static class Time
    {
        public static float time;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp(t, 0f, 1f);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public static float Distance(Vector3 a, Vector3 b)
        {
            return (float)Math.Sqrt((a - b).sqrMagnitude);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        /// <summary>
        /// All four parts are zero here, unlike Unity's identity, whose w is 1.
        /// </summary>
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    /// <summary>
    /// Real pixels, row by row from the bottom.
    /// </summary>
    public class Texture : Object
    {
        internal Color[] m_pixels;

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public int width { get; }

        public int height { get; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
        }

        public Color[] GetPixels()
        {
            return (Color[])m_pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            colors.CopyTo(m_pixels, 0);
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which uploads the pixels to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// Copies a block of the active render texture into this texture at (destX, destY).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    m_pixels[(destY + y) * width + destX + x] = from.m_pixels[((int)source.y + y) * from.width + (int)source.x + x];
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        private RenderTexture(int width, int height) : base(width, height)
        {
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Every call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
        /// pools these textures for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies the source into the target, taking the nearest pixel where the sizes differ.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    dest.m_pixels[y * dest.width + x] = source.m_pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
                }
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect textureRect { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot is ignored here, unlike Unity, which keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }
}
