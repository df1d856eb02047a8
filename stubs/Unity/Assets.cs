// Plain stand-in for the engine's textures, shaders, materials and asset bundles: they only hold values.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Keeps textures, materials and bundles as plain held values, with each texture's pixels in
    /// one row-major array read and written at y * width + x.
    /// </summary>
    public class Texture
    {
        public int width;
    }

    public class Texture2D : Texture
    {
        public Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        /// <summary>
        /// Does nothing in this stub, unlike Unity, where Apply uploads the set pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true)
        {
        }
    }

    public class Shader
    {
        /// <summary>The engine's shader of that name; here a new, empty shader.</summary>
        public static Shader Find(string name) => new();
    }

    public class Material
    {
        private readonly Dictionary<string, object> values = new();

        public Material(Shader shader)
        {
        }

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
    }

    public class AssetBundle
    {
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Asset bundle not found: " + path, path);
            return new AssetBundle();
        }

        /// <summary>A new shader or texture for <paramref name="name"/>; the bundle holds no real assets.</summary>
        public T LoadAsset<T>(string name) where T : class
        {
            if (typeof(T) == typeof(Shader))
                return Shader.Find(name) as T;
            if (typeof(T) == typeof(Texture2D))
                return new Texture2D(1, 1) as T;

            throw new ArgumentException("The stand-in bundle has no assets of type " + typeof(T).Name);
        }
    }
}
