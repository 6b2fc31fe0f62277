// Stand-in for the Unity engine (not served here): values, renderers, assets and the device state that
// the game reads. Resources reads the plain files under Resources/ beside the program.
namespace UnityEngine
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.Json;

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator /(Vector2 v, float d) => new Vector2(v.x / d, v.y / d);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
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
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;
    }

    public class Renderer : Component
    {
        public int sortingOrder;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];
        public Color startColor;
        public Color endColor;

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;

        public Vector3 GetPosition(int index) => _positions[index];
    }

    /// <summary>Holds a quad: a mesh of four vertices.</summary>
    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public class Mesh : Object
    {
        /// <summary>
        /// A new mesh reports four vertices in this stub, unlike Unity, where a new Mesh has none
        /// and vertexCount cannot be set.
        /// </summary>
        public int vertexCount = 4;
        public Color[] colors = new Color[0];
    }

    public class Texture2D : Object
    {
        public int width;
        public int height;
    }

    public class Sprite : Object
    {
        public Rect rect;
        public Texture2D texture;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        /// <summary>The file at that path under Resources/, without its extension and without regard to case.</summary>
        private static string Find(string path)
        {
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).FirstOrDefault(file =>
                string.Equals(Path.ChangeExtension(Path.GetRelativePath(root, file), null).Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A TextAsset, or a prefab: one component type's full name a line.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Find(path);
            if (file == null)
            {
                return null;
            }
            if (typeof(T) == typeof(TextAsset))
            {
                return new TextAsset { text = File.ReadAllText(file) } as T;
            }
            GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(file), true);
            foreach (string line in File.ReadAllLines(file).Where(l => l.Trim() != ""))
            {
                prefab.Add(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(line.Trim())).First(t => t != null), false);
            }
            return prefab as T;
        }

        /// <summary>The sprites of a sheet: the texture's width and height, then one sprite a line: name x y width height.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            // A path with no file throws here, because File.ReadAllLines gets null; Unity's
            // Resources.LoadAll gives an empty array instead.
            string[][] rows = File.ReadAllLines(Find(path)).Where(l => l.Trim() != "").Select(l => l.Trim().Split(' ')).ToArray();
            Texture2D texture = new Texture2D { width = int.Parse(rows[0][0]), height = int.Parse(rows[0][1]) };
            return rows.Skip(1).Select(r => new Sprite
            {
                name = r[0],
                texture = texture,
                rect = new Rect { x = Number(r[1]), y = Number(r[2]), width = Number(r[3]), height = Number(r[4]) },
            }).Cast<T>().ToArray();
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Does nothing in this stub; Unity's frees assets that nothing references and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>Reads public fields, enums as numbers.</summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        /// <summary>The host may set it (stand-in only).</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    }
}
