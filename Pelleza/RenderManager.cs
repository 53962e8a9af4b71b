using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    /// <summary>
    /// Singleton that owns the Renderer and the objects that draw through it. The camera looks
    /// down the Z axis onto the track's plane; its Z sets how much of the track shows.
    /// </summary>
    public class RenderManager
    {
        const float FieldOfView = MathHelper.PiOver4;

        private static RenderManager _instance = null;

        private Renderer _renderer = new Renderer();
        private List<IRenderable> _objects = new List<IRenderable>();
        private List<IRenderable> _visibleObjects = new List<IRenderable>();
        private GraphicsDevice _graphicsDevice;
        private ContentManager _content;
        private Vector3 _cameraPosition = new Vector3(0, 0, 500);
        private Matrix _viewMatrix = Matrix.Identity;
        private Matrix _projMatrix = Matrix.Identity;

        public static RenderManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RenderManager();
                }
                return _instance;
            }
        }

        private RenderManager()
        {
        }

        public ContentManager Content
        {
            get { return _content; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return _graphicsDevice; }
        }

        public Matrix ViewMatrix
        {
            get { return _viewMatrix; }
        }

        public Vector3 CameraPosition
        {
            get { return _cameraPosition; }
            set { _cameraPosition = value; }
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            _graphicsDevice = device;
            _content = content;
            _renderer.LoadContent(device, content);
        }

        /// <summary>
        /// Adding an object twice has no effect.
        /// </summary>
        public void AddObject(IRenderable obj)
        {
            if (!_objects.Contains(obj))
            {
                _objects.Add(obj);
            }
        }

        public void RemoveObject(IRenderable obj)
        {
            _objects.Remove(obj);
        }

        /// <summary>
        /// Draws the objects whose clipping box meets the area the camera sees on the track's
        /// plane, lowest Depth first.
        /// </summary>
        public void Draw()
        {
            Vector3 target = new Vector3(_cameraPosition.X, _cameraPosition.Y, 0);
            _viewMatrix = Matrix.CreateLookAt(_cameraPosition, target, Vector3.UnitY);

            float aspectRatio = _graphicsDevice.Viewport.AspectRatio;
            _projMatrix = Matrix.CreatePerspectiveFieldOfView(FieldOfView, aspectRatio, 1.0f, 10000.0f);

            float halfHeight = _cameraPosition.Z * (float)Math.Tan(FieldOfView / 2);
            float halfWidth = halfHeight * aspectRatio;
            CollisionBox view = new CollisionBox(
                new Vector2(_cameraPosition.X - halfWidth, _cameraPosition.Y - halfHeight),
                new Vector2(_cameraPosition.X + halfWidth, _cameraPosition.Y + halfHeight));

            _visibleObjects.Clear();
            foreach (IRenderable obj in _objects)
            {
                if (obj.WorldClippingBox.Intersects(view))
                {
                    _visibleObjects.Add(obj);
                }
            }
            _visibleObjects.Sort(CompareDepth);

            _renderer.Begin(_viewMatrix, _projMatrix);
            foreach (IRenderable obj in _visibleObjects)
            {
                obj.Draw(_renderer);
            }
            _renderer.End();
        }

        private static int CompareDepth(IRenderable a, IRenderable b)
        {
            return a.Depth.CompareTo(b.Depth);
        }
    }
}
