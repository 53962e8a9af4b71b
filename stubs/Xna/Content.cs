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

    public class ContentManager : IDisposable
    {
        private readonly Dictionary<string, object> _loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, string.Empty) { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>Texture2D (64x64, Name = assetName), SpriteFont, SoundEffect and Song are cached by name; other types throw.</summary>
        public virtual T Load<T>(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) throw new ArgumentNullException("assetName");
            object asset;
            if (!_loaded.TryGetValue(assetName, out asset))
            {
                asset = Create(typeof(T), assetName);
                _loaded.Add(assetName, asset);
            }
            if (!(asset is T))
                throw new ContentLoadException("Asset '" + assetName + "' was loaded before as " + asset.GetType().Name + ", not " + typeof(T).Name + ".");
            return (T)asset;
        }

        private object Create(Type type, string assetName)
        {
            if (type == typeof(Texture2D))
            {
                IGraphicsDeviceService service = ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                return new Texture2D(service == null ? null : service.GraphicsDevice, 64, 64) { Name = assetName };
            }
            if (type == typeof(SpriteFont)) return new SpriteFont();
            if (type == typeof(SoundEffect)) return new SoundEffect { Name = assetName };
            if (type == typeof(Song)) return new Song { Name = assetName };
            throw new ContentLoadException("Error loading \"" + assetName + "\": the stand-in has no content of type " + type.Name + ".");
        }

        public virtual void Unload()
        {
            foreach (object asset in _loaded.Values)
            {
                IDisposable disposable = asset as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            _loaded.Clear();
        }

        public void Dispose() { Unload(); }
    }
}
