// Stand-in for Unity's rendering classes: Mesh, MeshFilter, Renderer/MeshRenderer, Material, Shader, Texture,
// RenderTexture and ParticleSystem. They keep the state the scripts set and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public enum RenderTextureReadWrite { sRGB = 2 }

    public sealed class Mesh : Object
    {
        private Vector3[] mVertices = new Vector3[0];
        private int[] mTriangles = new int[0];
        private Vector2[] mUV = new Vector2[0];

        public Mesh() { }

        // As in Unity, the arrays are copied in and out, so changing a returned array changes nothing.
        public Vector3[] vertices { get { return (Vector3[])mVertices.Clone(); } set { mVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        /// <summary>
        /// Any index array is stored as given here; Unity instead rejects triangles that refer to
        /// vertices past the end of the vertex array and logs an error.
        /// </summary>
        public int[] triangles { get { return (int[])mTriangles.Clone(); } set { mTriangles = value == null ? new int[0] : (int[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])mUV.Clone(); } set { mUV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }

        protected internal override Object CloneObject()
        {
            Mesh copy = (Mesh)MemberwiseClone();
            copy.mVertices = (Vector3[])mVertices.Clone();
            copy.mTriangles = (int[])mTriangles.Clone();
            copy.mUV = (Vector2[])mUV.Clone();
            return copy;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> sIds = new Dictionary<string, int>();

        internal Shader() { }

        // A stable id per property name for the life of the process.
        public static int PropertyToID(string name)
        {
            lock (sIds)
            {
                int id;
                if (!sIds.TryGetValue(name, out id))
                {
                    id = sIds.Count + 1;
                    sIds.Add(name, id);
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        private Dictionary<int, float> mFloats = new Dictionary<int, float>();
        private Dictionary<int, Vector4> mVectors = new Dictionary<int, Vector4>();

        internal Material() { }

        /// <summary>
        /// Only the name and the float and vector values are copied; Unity's copy constructor also
        /// takes the source's shader and its other properties, such as textures.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            mFloats = new Dictionary<int, float>(source.mFloats);
            mVectors = new Dictionary<int, Vector4>(source.mVectors);
        }

        public void SetFloat(int nameID, float value) { mFloats[nameID] = value; }
        public void SetFloat(string propertyName, float value) { SetFloat(Shader.PropertyToID(propertyName), value); }
        public void SetVector(int nameID, Vector4 value) { mVectors[nameID] = value; }
        public void SetVector(string propertyName, Vector4 value) { SetVector(Shader.PropertyToID(propertyName), value); }
        public void SetColor(int nameID, Color value) { mVectors[nameID] = value; }
        public void SetColor(string propertyName, Color value) { SetColor(Shader.PropertyToID(propertyName), value); }

        protected internal override Object CloneObject()
        {
            Material copy = (Material)MemberwiseClone();
            copy.mFloats = new Dictionary<int, float>(mFloats);
            copy.mVectors = new Dictionary<int, Vector4>(mVectors);
            return copy;
        }
    }

    public class Texture : Object
    {
        internal Texture() { }
    }

    public class RenderTexture : Texture
    {
        private int mWidth;
        private int mHeight;
        private int mDepth;
        private RenderTextureFormat mFormat;
        private RenderTextureReadWrite mReadWrite;
        private bool mCreated;

        internal RenderTexture() { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            mWidth = width;
            mHeight = height;
            mDepth = depth;
            mFormat = format;
            mReadWrite = readWrite;
        }

        /// <summary>
        /// Create only raises a flag and always reports success, and Release only lowers it; Unity
        /// allocates and frees the texture on the graphics device, and its Create can return false.
        /// </summary>
        public bool Create()
        {
            mCreated = true;
            return true;
        }

        public void Release() { mCreated = false; }
    }

    public sealed class ParticleSystem : Component
    {
        private bool mPlaying;
        private bool mPaused;

        public Color startColor = Color.white;
        public float startSize = 1f;
        public float gravityModifier;

        public bool isPlaying { get { return mPlaying && !mPaused; } }

        // As in Unity, Play, Pause and Stop act on the child systems too.
        public void Play()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.mPlaying = true;
                ps.mPaused = false;
            }
        }

        public void Pause()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps.mPlaying) ps.mPaused = true;
        }

        public void Stop()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                ps.mPlaying = false;
                ps.mPaused = false;
            }
        }
    }
}
