// Stand-in for Microsoft XNA Framework 3.1: content loading (Microsoft.Xna.Framework.Content); every asset is a blank placeholder.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    public class ContentManager
    {
        private readonly Dictionary<string, object> _loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, string.Empty) { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }

        /// <summary>Texture2D (64x64, Name = assetName), SpriteFont, SoundEffect and Song are cached by name; other types throw.</summary>
        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!_loaded.TryGetValue(assetName, out asset))
            {
                asset = Create(typeof(T), assetName);
                _loaded.Add(assetName, asset);
            }
            return (T)asset;
        }

        private object Create(Type type, string assetName)
        {
            if (type == typeof(Texture2D)) return new Texture2D(null, 64, 64, 1, TextureUsage.None, SurfaceFormat.Color) { Name = assetName };
            if (type == typeof(SpriteFont)) return new SpriteFont();
            if (type == typeof(SoundEffect)) return new SoundEffect();
            if (type == typeof(Song)) return new Song();
            throw new ContentLoadException("Error loading \"" + assetName + "\": the stand-in has no content of type " + type.Name + ".");
        }

        public virtual void Unload()
        {
            _loaded.Clear();
        }
    }
}
