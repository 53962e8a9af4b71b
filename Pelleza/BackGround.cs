/*
 * Draws a screen-filling textured quad whose texture coordinates shift with ScreenPosition, so a
 * tiled image appears to scroll behind the track. LoadContent must run before Draw, because it
 * stores the device and content manager, builds the vertex declaration and effect, and loads the
 * texture. Loading a texture resets the tile size to the texture's pixel size. Each Draw
 * recomputes the corner positions from the viewport and the texture coordinates from the scroll
 * position, then renders a two-triangle strip with depth writes turned off. Setting TextureName
 * after LoadContent reloads the texture at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Pelleza
{
    public class BackGround
    {
        private Texture2D _texture;
        /// <summary>
        /// Tile size in screen pixels for one texture repeat; any value set here is overwritten
        /// with the texture's width and height whenever a texture loads.
        /// </summary>
        private float _tileWidth = 512;
        private float _tileHeight = 512;
        private VertexDeclaration _vertexDecl;
        private VertexPositionColorTexture[] _vertices = new VertexPositionColorTexture[4];
        private GraphicsDevice _graphicsDevice;
        private BasicEffect _effect;
        private float _alpha = 1.0f;
        private float _screenWidth;
        private float _screenHeight;
        private string _textureName = "track_background3";
        private Vector2 _screenPosition;
        private float _trackWidth;
        private float _trackHeight;
        private ContentManager _content;

        public BackGround()
        { }

        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }

        public string TextureName
        {
            get { return _textureName; }
            set
            {
                _textureName = value;
                // Before LoadContent there is no content manager, so the name is only stored and
                // LoadContent loads it later.
                if (_content != null)
                    LoadTexture();
            }
        }

        /// <summary>
        /// Divisor for the horizontal scroll fraction in CalcTexcoords; left at zero, the
        /// coordinates become infinite or NaN.
        /// </summary>
        public float TrackWidth
        {
            set { _trackWidth = value; }
        }

        public float TrackHeight
        {
            set { _trackHeight = value; }
        }

        public Vector2 ScreenPosition
        {
            get { return _screenPosition; }
            set { _screenPosition = value; }
        }

        public float TileWidth
        {
            get { return _tileWidth;}
            set { _tileWidth = value; }
        }

        public float TileHeight
        {
            get { return _tileHeight; }
            set { _tileHeight = value; }
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            _graphicsDevice = device;
            _content = content;
            _vertexDecl = new VertexDeclaration(_graphicsDevice, VertexPositionColorTexture.VertexElements);
            _effect = new BasicEffect(_graphicsDevice, null);
            LoadTexture();
        }

        void LoadTexture()
        {
            // The texture manager is a shared instance, so these three settings are rewritten on
            // every load and replace whatever another caller set.
            TextureManager.Instance.BasePath = @"..\..\..\..\Content\";
            TextureManager.Instance.ContentManager = _content;
            TextureManager.Instance.GraphicsDevice = _graphicsDevice;
            _texture = TextureManager.Instance.LoadTexture("Images\\" + _textureName);

            this.TileWidth = _texture.Width;
            this.TileHeight = _texture.Height;
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw()
        {
            // Recomputed every frame so that a viewport resize or a scroll change takes effect
            // immediately.
            CalcVertices();
            CalcTexcoords();

            _graphicsDevice.VertexDeclaration = _vertexDecl;
            // With depth writes off, the background does not hide objects drawn after it; the
            // setting is restored after the passes.
            _graphicsDevice.RenderState.DepthBufferWriteEnable = false;
            // Wrap addressing lets coordinates outside 0..1 repeat the image, and CalcTexcoords
            // relies on this for both the tiling and the scroll offset.
            _graphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
            _graphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;

            _effect.Begin();
            // A viewport-sized orthographic projection centred on the origin maps the pixel
            // positions from CalcVertices one to one onto the screen.
            _effect.Projection = Matrix.CreateOrthographic(_screenWidth, _screenHeight, 0.0f, 1000.0f);
            _effect.World = Matrix.Identity;
            _effect.View = Matrix.Identity;
            _effect.LightingEnabled = false;
            _effect.VertexColorEnabled = false;
            _effect.Texture = _texture;
            _effect.TextureEnabled = true;
            _effect.Alpha = _alpha;

            foreach (EffectPass pass in _effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                    // The four vertices in strip order (top-left, top-right, bottom-left,
                    // bottom-right) form two triangles.
                    _graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _vertices, 0, 2);
                pass.End();
            }

            _effect.End();
            _graphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }


        private void CalcVertices()
        {
            _screenWidth = _graphicsDevice.Viewport.Width;
            _screenHeight = _graphicsDevice.Viewport.Height;

            float halfWidth = _screenWidth / 2.0f;
            float halfHeight = _screenHeight / 2.0f;

            // Centres the quad on the origin; for example, an 800x600 viewport gives left -400,
            // right 400, top 300 and bottom -300.
            float left = 0.0f - halfWidth;
            float right = _screenWidth - halfWidth;
            float top = halfHeight - 0.0f;
            float bottom = halfHeight - _screenHeight;

            _vertices[0].Position = new Vector3(left, top, 0.0f);
            _vertices[1].Position = new Vector3(right, top, 0.0f);
            _vertices[2].Position = new Vector3(left, bottom, 0.0f);
            _vertices[3].Position = new Vector3(right, bottom, 0.0f);
            _vertices[0].Color = Color.White;
            _vertices[1].Color = Color.White;
            _vertices[2].Color = Color.White;
            _vertices[3].Color = Color.White;
        }

        private void CalcTexcoords()
        {
            // The scroll offset is a fraction of the track size; a negative X is moved into range
            // by adding the track width, for example a width of 2000 and X of -500 give 1500/2000
            // = 0.75. Y gets no such adjustment.
            float minX = _screenPosition.X / _trackWidth;
            if (_screenPosition.X < 0)
            {
                minX = (_trackWidth + _screenPosition.X) / _trackWidth;
            }

            float minY = _screenPosition.Y / _trackHeight;
            // The span is the number of tile repeats across the screen; an 800-pixel screen with
            // 512-pixel tiles gives 1.5625.
            float maxX = (minX + (_screenWidth / _tileWidth));
            float maxY = (minY + (_screenHeight / _tileHeight));

            _vertices[0].TextureCoordinate.X = minX;
            _vertices[0].TextureCoordinate.Y = minY;
            _vertices[1].TextureCoordinate.X = maxX;
            _vertices[1].TextureCoordinate.Y = minY;
            _vertices[2].TextureCoordinate.X = minX;
            _vertices[2].TextureCoordinate.Y = maxY;
            _vertices[3].TextureCoordinate.X = maxX;
            _vertices[3].TextureCoordinate.Y = maxY;
        }
    }
}
