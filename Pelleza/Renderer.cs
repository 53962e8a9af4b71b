/*
 * Collects one frame's drawing requests between Begin and End and then submits them through a
 * single BasicEffect: track triangles with drop shadows, fading ribbon trails and textured
 * sprites. Begin clears the queues and stores the view and projection matrices. The DrawTrack,
 * DrawRibbon and DrawSprite calls only fill preallocated arrays, adding the shared Offset to every
 * position. End then draws the track buckets, then the ribbons, then the sprites sorted and
 * batched by texture. LoadContent must run before End, because it creates the effect, the vertex
 * declarations and the track textures whose list order matches each triangle's Type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Pelleza
{
    public class Renderer : IRenderer
    {
        /// <summary>
        /// Size of the sprite pool and of the sprite vertex buffer; DrawSprite calls beyond this
        /// many in one frame are ignored.
        /// </summary>
        private const int MaxSprites = 256;
        /// <summary>
        /// Number of pooled sprites filled since Begin; only the first _numSprites entries of
        /// _sprites are sorted and drawn.
        /// </summary>
        private int _numSprites = 0;

        private GraphicsDevice _graphicsDevice;
        private ContentManager _content;
        private BasicEffect _basicEffect;
        /// <summary>
        /// Position, colour and texture layout, used for track buckets and sprites; ribbons use the
        /// colour-only declaration below.
        /// </summary>
        private VertexDeclaration _vertexDecl;
        private VertexDeclaration _vertexDeclRibbon;

        /// <summary>
        /// Added to every position when it is queued, not when it is drawn, so changing it
        /// mid-frame affects only later calls.
        /// </summary>
        private Vector2 _offset;

        /// <summary>
        /// Six vertices (two triangles) per sprite, so one frame's full pool fits; each texture
        /// batch is written again from index 0.
        /// </summary>
        private VertexPositionColorTexture[] _spriteVertices = new VertexPositionColorTexture[MaxSprites*3*2];
        private List<Sprite> _sprites = new List<Sprite>();

        /// <summary>
        /// Index 0 collects shadow triangles and index Type+1 collects the triangles of each track
        /// type.
        /// </summary>
        private List<Bucket> _buckets = new List<Bucket>();

        /// <summary>
        /// The index in this list is the triangle Type used by DrawTrack and DrawTrackBuckets, so
        /// the add order in LoadContent defines that mapping.
        /// </summary>
        private List<Texture2D> _trackTextures = new List<Texture2D>();

        private int _numRibbonVerts = 0;
        /// <summary>
        /// Shared by all ribbons of a frame; each ribbon takes 1 + 2 × its node count entries.
        /// </summary>
        private VertexPositionColor[] _ribbonVertices = new VertexPositionColor[1000];

        private Renderer.Sprite.Comparer _spriteComparer = new Renderer.Sprite.Comparer();

        private Matrix _viewMatrix;
        private Matrix _projMatrix;

        /// <summary>
        /// Set per sprite in DrawSprites and read when a batch is flushed, so a batch uses the mode
        /// of the last sprite added to it.
        /// </summary>
        private TextureAddressMode _addressU;

        /// <summary>
        /// One entry per ribbon queued this frame, recording its slice of _ribbonVertices.
        /// </summary>
        List<RibbonEntry> _ribbons = new List<RibbonEntry>();

        /// <summary>
        /// Builds eight buckets, one for shadows plus seven that line up with the seven textures
        /// LoadContent loads, and fills the sprite pool with empty Sprite objects that are refilled
        /// through Set every frame.
        /// </summary>
        public Renderer()
        {
            for (int i = 0; i < 8; i++)
            {
                _buckets.Add(new Bucket(i));
            }
            for (int i = 0; i < MaxSprites; i++)
            {
                _sprites.Add( new Sprite() );
            }
        }

        /// <summary>
        /// Stores the device and content manager for later draws; the Clear keeps a repeated call
        /// from appending a second set of textures and shifting the Type mapping.
        /// </summary>
        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            _graphicsDevice = device;
            _content = content;
            _basicEffect = new BasicEffect(_graphicsDevice, null);
            _vertexDecl = new VertexDeclaration(_graphicsDevice, VertexPositionColorTexture.VertexElements);
            _vertexDeclRibbon = new VertexDeclaration(_graphicsDevice, VertexPositionColor.VertexElements);
            _trackTextures.Clear();
            _trackTextures.Add(content.Load<Texture2D>("Images\\rata_nuoli_tex"));
            _trackTextures.Add(content.Load<Texture2D>("Images\\finishline"));
            _trackTextures.Add(content.Load<Texture2D>("Images\\rata_nuoli_tex_alt"));
            _trackTextures.Add(content.Load<Texture2D>("Images\\rata_nuoli_tex_blue"));
            _trackTextures.Add(content.Load<Texture2D>("Images\\rata_nuoli_tex_red"));
            _trackTextures.Add(content.Load<Texture2D>("Images\\rata_boost_right"));
            _trackTextures.Add(content.Load<Texture2D>("Images\\rata_boost_left"));

        }

        public void UnloadContent()
        {
        }

        public Vector2 Offset
        {
            set { _offset = value; }
        }

        /// <summary>
        /// Must open every frame: it only rewinds the bucket, ribbon and sprite counters, so old
        /// array contents stay in place and are overwritten by the next queued data.
        /// </summary>
        public void Begin(Matrix viewMatrix, Matrix projMatrix)
        {
            foreach (Bucket b in _buckets)
            {
                b.Reset();
            }
            _numRibbonVerts = 0;
            _ribbons.Clear();
            _numSprites = 0;

            _projMatrix = projMatrix;
            _viewMatrix = viewMatrix;
        }

        /// <summary>
        /// Submits everything queued since Begin in a fixed order: track shadows and surfaces, then
        /// ribbons, then sprites.
        /// </summary>
        public void End()
        {
            DrawTrackBuckets();
            DrawRibbons();

            // Inverts the view and then puts back the view's own translation, giving the inverse
            // of the rotation and scale part combined with the original translation; DrawTrack and
            // DrawRibbon build the same matrix.
            Matrix inverseView = Matrix.Invert(_viewMatrix);
            inverseView.Translation = _viewMatrix.Translation;

            DrawSprites(inverseView, _projMatrix);
        }

        /// <summary>
        /// Turns the layer into a depth through Track.Instance.GetLayerDepth and draws untinted and
        /// unflipped.
        /// </summary>
        public void DrawSprite(int layer, Texture2D texture, Vector2 position, Vector2 size, float rotation)
        {
            DrawSprite(texture, position, size, rotation, Track.Instance.GetLayerDepth(layer), SpriteEffects.None);
        }

        /// <summary>
        /// Frame-animated variant where frameNumber selects a frameWidth × frameHeight cell of the
        /// texture, counted left to right and then top to bottom; DrawSprites divides the texture
        /// width by frameWidth, so it must be non-zero.
        /// </summary>
        public void DrawSprite(int layer, Texture2D texture, Vector2 position, Vector2 size, float rotation, int frameWidth, int frameHeight, int frameNumber)
        {
            if (_numSprites < MaxSprites)
            {
                _sprites[_numSprites].Set(texture, position + _offset, size, rotation, Track.Instance.GetLayerDepth(layer), Color.White, SpriteEffects.None, frameWidth, frameHeight, frameNumber);
                _numSprites++;
            }
        }

        public void DrawSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth)
        {
            DrawSprite(texture, position, size, rotation, depth, SpriteEffects.None);
        }

        public void DrawSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, SpriteEffects effect)
        {
            DrawSprite(texture, position, size, rotation, depth, Color.White, effect);
        }

        /// <summary>
        /// Every position-based overload ends here; the position is shifted by Offset now, and when
        /// the pool already holds MaxSprites entries the call does nothing.
        /// </summary>
        public void DrawSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect)
        {
            if (_numSprites < MaxSprites)
            {
                _sprites[_numSprites].Set(texture, position + _offset, size, rotation, depth, color, effect);
                _numSprites++;
            }
        }

        /// <summary>
        /// Queues a sprite that fills an axis-aligned box, tiles its texture across it and scrolls
        /// it by anim; see the UseDestRect path in DrawSprites.
        /// </summary>
        public void DrawSprite(Texture2D texture, CollisionBox bbox, float angle, float anim)
        {
            if (_numSprites < MaxSprites)
            {
                // Builds a new box from bbox's corners so that Move shifts the new box rather than
                // the caller's.
                CollisionBox destRect = new CollisionBox(bbox.Min, bbox.Max);
                destRect.Move(_offset);
                _sprites[_numSprites].Set(texture, destRect, angle, anim);
                _numSprites++;
            }
        }

        /// <summary>
        /// Pre-transforms each triangle's three vertices on the CPU into the bucket for its Type
        /// and adds a shadowed copy to bucket 0; a bucket holds 8048 vertices, which is 2682
        /// triangles, and the shadow bucket is shared by all types.
        /// </summary>
        public void DrawTrack(List<TrackTriangle> triangles)
        {
            Matrix inverseView = Matrix.Invert(_viewMatrix);
            inverseView.Translation = _viewMatrix.Translation;

            // Added after the transform, so the shadow is shifted by 4 in X, −4 in Y and −0.1 in Z
            // in the transformed space.
            Vector3 shadowOffset = new Vector3(4, -4, -0.1f);

            int layerCount = Track.Instance.Layers.Count;
            foreach (TrackTriangle triangle in triangles)
            {
                // Bucket Type+1 and texture Type both come from the triangle's Type, so Type must
                // index the seven loaded textures (0 to 6).
                Bucket triangleBucket = _buckets[triangle.Type + 1];
                // The bucket keeps this texture, but DrawTrackBuckets reads _trackTextures by
                // bucket index instead.
                triangleBucket.Texture = _trackTextures[triangle.Type];
                Bucket shadowBucket = _buckets[0];
                for (int j = 0; j < 3; j++)
                {
                    Vector3 pos = Vector3.Transform(triangle.Verts[j] + new Vector3(_offset.X, _offset.Y, 0), inverseView);
                    triangleBucket.Verts[triangleBucket.NumVerts].Position = pos;
                    triangleBucket.Verts[triangleBucket.NumVerts].TextureCoordinate = triangle.TexCoords[j];
                    triangleBucket.Verts[triangleBucket.NumVerts].Color = Color.White;
                    triangleBucket.NumVerts++;

                    shadowBucket.Verts[shadowBucket.NumVerts].Position = pos + shadowOffset;
                    shadowBucket.Verts[shadowBucket.NumVerts].TextureCoordinate = triangle.TexCoords[j];
                    // Shadow vertices are black at 0.8 alpha; their texture coordinates are copied
                    // even though bucket 0 is drawn untextured.
                    shadowBucket.Verts[shadowBucket.NumVerts].Color = new Color(0, 0, 0, 0.8f);
                    shadowBucket.NumVerts++;
                }
            }
        }

        /// <summary>
        /// Builds one triangle strip per ribbon: a transparent tip vertex at ribbon.Position, then
        /// a pair of vertices per node either side of the node's direction, narrowing and fading
        /// along the list.
        /// </summary>
        public void DrawRibbon(Ribbon ribbon)
        {
            // If the ribbon has no parts, we can't draw anything
            if (ribbon.Nodes.Count == 0)
                return;

            var entry = new RibbonEntry();
            // Records where this ribbon's vertices start in the shared array, so DrawRibbons can
            // draw only this slice.
            entry._firstVertex = _numRibbonVerts;

            var part = ribbon.Nodes.First;
            if (part == null)
                return;

            int i = _numRibbonVerts;
            int nparts = 0;
            var maxHalfWidth = ribbon.Radius;
            // Uses the RenderManager's view matrix rather than the one passed to Begin, then
            // applies the same invert-and-restore-translation step as End.
            var inverseView = RenderManager.Instance.ViewMatrix;
            inverseView = Matrix.Invert(inverseView);
            inverseView.Translation = RenderManager.Instance.ViewMatrix.Translation;

            Vector4 startColor = ribbon.Color;
            Vector4 endColor = new Vector4(1, 1, 1, 0);

            // With 4 nodes the step is 0.25, so the colour fraction applied after each node runs
            // 0.25, 0.5, 0.75 and 1.
            float colorLerpStep = 1.0f / ribbon.Nodes.Count;
            float colorLerp = colorLerpStep;

            // The tip vertex is white with zero alpha.
            _ribbonVertices[i].Color = new Color(endColor);
            _ribbonVertices[i++].Position = Vector3.Transform(new Vector3(ribbon.Position.X + _offset.X, ribbon.Position.Y + _offset.Y, 0), inverseView);

            while (part != null)
            {
                // Half width falls linearly by node index: with radius 8 and 4 nodes the pairs are
                // 8, 6, 4 and 2 units from the centre, never reaching 0.
                var halfWidth = MathHelper.Lerp(maxHalfWidth, 0.0f, (float)nparts / ribbon.Nodes.Count);
                var perpendicular = VectorHelper.GetPerpendicular(part.Value.Direction);
                var perp3 = new Vector3(perpendicular.X, perpendicular.Y, 0);
                var part3 = new Vector3(part.Value.Position.X + _offset.X, part.Value.Position.Y + _offset.Y, 0);
                var part3Pos = Vector3.Transform(part3, inverseView);
                _ribbonVertices[i].Color = new Color(startColor);
                _ribbonVertices[i++].Position = part3Pos + perp3 * halfWidth;
                _ribbonVertices[i].Color = new Color(startColor);
                _ribbonVertices[i++].Position = part3Pos - perp3 * halfWidth;
                ++nparts;
                part = part.Next;
                // Each node's colour moves from the previous colour toward transparent white by a
                // growing fraction, so the fade speeds up toward the tail; the fraction is capped
                // at 1.
                startColor = Vector4.Lerp(startColor, endColor, colorLerp);
                colorLerp = MathHelper.Min(1.0f, colorLerp + colorLerpStep);
            }
            _numRibbonVerts = i;

            // Equals 1 + 2 × node count; for 4 nodes this is 9 vertices.
            entry._numVerts = _numRibbonVerts - entry._firstVertex;

            _ribbons.Add(entry);
        }

        /// <summary>
        /// Draws each queued ribbon as its own strip with vertex colours, no texture and alpha
        /// blending; a strip of n vertices gives n − 2 triangles, so 4 nodes give 7.
        /// </summary>
        private void DrawRibbons()
        {
            _graphicsDevice.RenderState.DepthBufferEnable = true;
            _graphicsDevice.RenderState.CullMode = CullMode.None;
            _graphicsDevice.VertexDeclaration = _vertexDeclRibbon;
            _graphicsDevice.RenderState.AlphaBlendEnable = true;

            for (int i = 0; i < _ribbons.Count; i++)
            {
                var ribbon = _ribbons[i];
                _basicEffect.Begin();
                _basicEffect.TextureEnabled = false;
                _basicEffect.VertexColorEnabled = true;
                _basicEffect.Projection = _projMatrix;
                _basicEffect.World = Matrix.Identity;
                _basicEffect.View = Matrix.Identity;
                _basicEffect.LightingEnabled = false;
                _basicEffect.Alpha = 1.0f;
                EffectPassCollection passes = _basicEffect.CurrentTechnique.Passes;
                foreach (EffectPass pass in passes)
                {
                    pass.Begin();
                    RenderManager.Instance.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, _ribbonVertices, ribbon._firstVertex, ribbon._numVerts-2);
                    pass.End();
                }
                _basicEffect.End();
            }
        }

        /// <summary>
        /// Walks the buckets in index order, so the shadow bucket 0 is drawn before the track
        /// surfaces; empty buckets are skipped without touching device state.
        /// </summary>
        private void DrawTrackBuckets()
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                Bucket b = _buckets[i];
                if (b.NumVerts != 0)
                {
                    _graphicsDevice.RenderState.DepthBufferEnable = true;
                    _graphicsDevice.RenderState.CullMode = CullMode.None;
                    _graphicsDevice.VertexDeclaration = _vertexDecl;
                    _basicEffect.Begin();
                    // Bucket 0 uses only vertex colours and blending to darken what is underneath.
                    if (i == 0)
                    {
                        // Shadow
                        _basicEffect.VertexColorEnabled = true;
                        _basicEffect.TextureEnabled = false;
                        // Set on top of the 0.8 vertex alpha that DrawTrack gives shadow vertices.
                        _basicEffect.Alpha = 0.8f;
                        _graphicsDevice.RenderState.AlphaBlendEnable = true;
                    }
                    else
                    {
                        // Normal
                        _graphicsDevice.RenderState.AlphaBlendEnable = false;
                        _basicEffect.VertexColorEnabled = false;
                        _basicEffect.TextureEnabled = true;
                        _basicEffect.Alpha = 1;
                        // i − 1 reverses the Type + 1 mapping that DrawTrack used to choose this
                        // bucket.
                        _basicEffect.Texture = _trackTextures[i-1];
                    }

                    _basicEffect.Projection = _projMatrix;
                    _basicEffect.World = Matrix.Identity;
                    _basicEffect.View = Matrix.Identity;
                    _basicEffect.LightingEnabled = false;

                    // Wrap lets track texture coordinates outside 0..1 repeat the texture.
                    _graphicsDevice.SamplerStates[0].AddressU = TextureAddressMode.Wrap;
                    _graphicsDevice.SamplerStates[0].AddressV = TextureAddressMode.Wrap;
                    EffectPassCollection passes = _basicEffect.CurrentTechnique.Passes;
                    foreach (EffectPass pass in passes)
                    {
                        pass.Begin();
                        // Vertices are stored as a triangle list, three per triangle.
                        _graphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, b.Verts, 0, b.NumVerts / 3);
                        pass.End();
                    }
                    _basicEffect.End();
                }
            }
        }

        private void AddSprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect)
        {
            _sprites.Add( new Sprite(texture, position, size, rotation, depth, color, effect) );
        }

        /// <summary>
        /// Sorts the filled part of the pool, builds six vertices per sprite, and flushes one draw
        /// each time the texture changes, so the number of draws equals the number of texture runs
        /// in the sorted order.
        /// </summary>
        public void DrawSprites(Matrix viewMatrix, Matrix projMatrix)
        {
            if (_numSprites == 0)
                return;

            // Sorts only indices 0 to _numSprites − 1, so stale pool entries beyond them stay out
            // of the order.
            if (_numSprites > 1)
                _sprites.Sort(0, _numSprites, _spriteComparer);

            Texture2D texture = _sprites[0].Texture;
            int vertexCount = 0;
            for (int i = 0; i < _numSprites; i++)
            {
                Sprite s = _sprites[i];
                // Flushes the finished batch before this sprite's vertices are written;
                // vertexCount restarts at 0, and _addressU still holds the previous sprite's mode
                // at this point.
                if (texture != s.Texture)
                {
                    DrawSpriteBuckets(texture, vertexCount, viewMatrix, projMatrix);
                    texture = s.Texture;
                    vertexCount = 0;
                }

                Matrix rot = Matrix.CreateRotationZ(s.Rotation);
                Vector2 tlPos, trPos, brPos, blPos;
                Vector2 tltc, trtc, brtc, bltc;
                Vector3 tl, tr, br, bl;
                // Box mode: the quad stays axis-aligned on the box corners, and rotation and
                // scrolling act on the texture coordinates instead.
                if (s.UseDestRect)
                {
                    tlPos = new Vector2(s.DestRect.Left, s.DestRect.Top);
                    trPos = new Vector2(s.DestRect.Right, s.DestRect.Top);
                    brPos = new Vector2(s.DestRect.Right, s.DestRect.Bottom);
                    blPos = new Vector2(s.DestRect.Left, s.DestRect.Bottom);

                    tl = VectorHelper.ToVec3(tlPos, s.Depth);
                    tr = VectorHelper.ToVec3(trPos, s.Depth);
                    br = VectorHelper.ToVec3(brPos, s.Depth);
                    bl = VectorHelper.ToVec3(blPos, s.Depth);

                    // Texture coordinates scale by box size over texture size, so a 64-wide box
                    // over a 32-wide texture gets U from 0 to 2 and, with Wrap, shows the texture
                    // twice.
                    float texWidth = s.Texture.Width;
                    float texHeight = s.Texture.Height;
                    float tcWidth = s.DestRect.Width / texWidth;
                    float tcHeight = s.DestRect.Height / texHeight;

                    tltc = new Vector2(0, 0);
                    trtc = new Vector2(tcWidth, 0);
                    brtc = new Vector2(tcWidth, tcHeight);
                    bltc = new Vector2(0, tcHeight);

                    // Rotating the coordinates about (0,0) turns the tiled pattern inside the
                    // unrotated box.
                    tltc = Vector2.Transform(tltc, rot);
                    trtc = Vector2.Transform(trtc, rot);
                    brtc = Vector2.Transform(brtc, rot);
                    bltc = Vector2.Transform(bltc, rot);

                    // Subtracting Anim from U scrolls the pattern along X; Wrap keeps the result
                    // repeating.
                    tltc.X -= s.Anim;
                    trtc.X -= s.Anim;
                    brtc.X -= s.Anim;
                    bltc.X -= s.Anim;

                    _addressU = TextureAddressMode.Wrap;
                }
                else
                {
                    _addressU = TextureAddressMode.Clamp;
                    // Corners are centred on the origin with the top at +Y, so rotation turns the
                    // quad about its centre before it is moved to Position.
                    tlPos = new Vector2(-s.Size.X * 0.5f, s.Size.Y * 0.5f);
                    trPos = new Vector2(s.Size.X * 0.5f, s.Size.Y * 0.5f);
                    brPos = new Vector2(s.Size.X * 0.5f, -s.Size.Y * 0.5f);
                    blPos = new Vector2(-s.Size.X * 0.5f, -s.Size.Y * 0.5f);

                    tl = VectorHelper.ToVec3(s.Position + Vector2.Transform(tlPos, rot), s.Depth);
                    tr = VectorHelper.ToVec3(s.Position + Vector2.Transform(trPos, rot), s.Depth);
                    br = VectorHelper.ToVec3(s.Position + Vector2.Transform(brPos, rot), s.Depth);
                    bl = VectorHelper.ToVec3(s.Position + Vector2.Transform(blPos, rot), s.Depth);

                    tltc = new Vector2(0, 0);
                    trtc = new Vector2(1, 0);
                    brtc = new Vector2(1, 1);
                    bltc = new Vector2(0, 1);

                    if (s.FrameAnimated)
                    {
                        int texWidth = s.Texture.Width;
                        int texHeight = s.Texture.Height;
                        // Example: 256-texel width and 64-texel frames give 4 frames per row, so
                        // frame 6 is column 2, row 1, and its top-left U is 2 × 0.25 = 0.5.
                        int numFramesInRow = texWidth / s.FrameWidth;
                        int fx = s.FrameNumber % numFramesInRow;
                        int fy = s.FrameNumber / numFramesInRow;
                        float tcWidth = (float)s.FrameWidth / texWidth;
                        float tcHeight = (float)s.FrameHeight / texHeight;
                        tltc.X = fx * tcWidth;
                        tltc.Y = fy * tcHeight;
                        trtc.X = tltc.X + tcWidth;
                        trtc.Y = tltc.Y;
                        brtc.X = trtc.X;
                        brtc.Y = tltc.Y + tcHeight;
                        bltc.X = tltc.X;
                        bltc.Y = brtc.Y;
                    }
                    // FlipHorizontally overwrites V with 1 at the top and 0 at the bottom,
                    // replacing any frame rows chosen above.
                    if ((s.Effect & SpriteEffects.FlipHorizontally) != 0)
                    {
                        tltc.Y = 1;
                        trtc.Y = 1;
                        brtc.Y = 0;
                        bltc.Y = 0;
                    }
                    // FlipVertically overwrites U with 1 on the left and 0 on the right, replacing
                    // any frame columns chosen above.
                    if ((s.Effect & SpriteEffects.FlipVertically) != 0)
                    {
                        tltc.X = 1;
                        trtc.X = 0;
                        brtc.X = 0;
                        bltc.X = 1;
                    }
                }

                // Two triangles per quad, tl-tr-bl and bl-tr-br, sharing the diagonal from tr to
                // bl.
                _spriteVertices[vertexCount + 0].Position = tl;
                _spriteVertices[vertexCount + 1].Position = tr;
                _spriteVertices[vertexCount + 2].Position = bl;
                _spriteVertices[vertexCount + 3].Position = bl;
                _spriteVertices[vertexCount + 4].Position = tr;
                _spriteVertices[vertexCount + 5].Position = br;
                          
                _spriteVertices[vertexCount + 0].TextureCoordinate = tltc;
                _spriteVertices[vertexCount + 1].TextureCoordinate = trtc;
                _spriteVertices[vertexCount + 2].TextureCoordinate = bltc;
                _spriteVertices[vertexCount + 3].TextureCoordinate = bltc;
                _spriteVertices[vertexCount + 4].TextureCoordinate = trtc;
                _spriteVertices[vertexCount + 5].TextureCoordinate = brtc;

                _spriteVertices[vertexCount + 0].Color = s.Color;
                _spriteVertices[vertexCount + 1].Color = s.Color;
                _spriteVertices[vertexCount + 2].Color = s.Color;
                _spriteVertices[vertexCount + 3].Color = s.Color;
                _spriteVertices[vertexCount + 4].Color = s.Color;
                _spriteVertices[vertexCount + 5].Color = s.Color;
                vertexCount += 6;
            }

            // Draws the last batch, which the loop never flushes.
            DrawSpriteBuckets(texture, vertexCount, viewMatrix, projMatrix);
        }

        /// <summary>
        /// Draws vertexCount vertices from the start of _spriteVertices with one texture, vertex
        /// colours and blending, using the passed view matrix rather than identity.
        /// </summary>
        private void DrawSpriteBuckets(Texture2D texture, int vertexCount, Matrix viewMatrix, Matrix projMatrix)
        {
            if (vertexCount == 0)
                return;

            _graphicsDevice.VertexDeclaration = _vertexDecl;
            _graphicsDevice.RenderState.DepthBufferEnable = true;
            _graphicsDevice.RenderState.AlphaBlendEnable = true;
            // The same mode is used for U and V, so box sprites tile in both directions and other
            // sprites clamp in both.
            _graphicsDevice.SamplerStates[0].AddressU = _addressU;
            _graphicsDevice.SamplerStates[0].AddressV = _addressU;
            _basicEffect.Begin();
            _basicEffect.LightingEnabled = false;
            _basicEffect.VertexColorEnabled = true;
            _basicEffect.Texture = texture;
            _basicEffect.TextureEnabled = true;
            _basicEffect.View = viewMatrix;
            _basicEffect.Projection = projMatrix;
            _basicEffect.World = Matrix.Identity;
            _basicEffect.Alpha = 1;
            EffectPassCollection passes = _basicEffect.CurrentTechnique.Passes;
            foreach (EffectPass pass in passes)
            {
                pass.Begin();
                _graphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, _spriteVertices, 0, vertexCount / 3);
                pass.End();
            }
            _basicEffect.End();
        }

        /// <summary>
        /// One queued draw request; which fields are read depends on UseDestRect and then on
        /// FrameAnimated.
        /// </summary>
        private class Sprite
        {
            public Vector2 Position;
            public Vector2 Size;
            public float Rotation;
            public float Depth;
            public Texture2D Texture;
            public SpriteEffects Effect;
            public Color Color;
            public bool FrameAnimated;
            public int FrameNumber;
            public int FrameWidth;
            public int FrameHeight;
            public bool UseDestRect;
            public CollisionBox DestRect;
            public float Anim;
            /// <summary>
            /// Fixes depth at 0.666 and colour at white with 0.6 alpha; Position, Size, Effect and
            /// the frame fields keep old values, which the box path does not read.
            /// </summary>
            public void Set(Texture2D texture, CollisionBox destRect, float rotation, float anim)
            {
                Texture = texture;
                UseDestRect = true;
                DestRect = destRect;
                Rotation = rotation;
                Depth = 0.666f;
                Anim = anim;
                Color = new Color(1, 1, 1, 0.6f);
            }
            /// <summary>
            /// Clears the frame and box flags so a reused pool entry carries no state from a
            /// previous frame.
            /// </summary>
            public void Set(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect)
            {
                Texture = texture;
                Position = position;
                Size = size;
                Rotation = rotation;
                Depth = depth;
                Color = color;
                Effect = effect;
                FrameAnimated = false;
                FrameWidth = 0;
                FrameHeight = 0;
                FrameNumber = 0;
                UseDestRect = false;
            }
            public void Set(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect, int frameWidth, int frameHeight, int frameNumber)
            {
                Set(texture, position, size, rotation, depth, color, effect);
                FrameAnimated = true;
                FrameWidth = frameWidth;
                FrameHeight = frameHeight;
                FrameNumber = frameNumber;
                UseDestRect = false;
            }
            public Sprite()
            {
            }
            public Sprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect)
            {
                Texture = texture;
                Position = position;
                Size = size;
                Rotation = rotation;
                Depth = depth;
                Color = color;
                Effect = effect;
                FrameAnimated = false;
                FrameWidth = 0;
                FrameHeight = 0;
                FrameNumber = 0;
            }
            public Sprite(Texture2D texture, Vector2 position, Vector2 size, float rotation, float depth, Color color, SpriteEffects effect, int frameWidth, int frameHeight, int frameNumber)
                : this(texture, position, size, rotation, depth, color, effect)
            {
                FrameAnimated = true;
                FrameNumber = frameNumber;
                FrameWidth = frameWidth;
                FrameHeight = frameHeight;
            }
            /// <summary>
            /// Same ordering as Comparer.Compare.
            /// </summary>
            public static int Compare(Sprite a, Sprite b)
            {
                int nDepth = a.Depth.CompareTo(b.Depth);
                if (nDepth != 0)
                    return nDepth;

                int nTexture = a.Texture.Name.CompareTo(b.Texture.Name);
                if (nTexture != 0)
                    return nTexture;

                int nX = a.Position.X.CompareTo(b.Position.X);
                if (nX != 0)
                    return nX;

                return a.Position.Y.CompareTo(b.Position.Y);
            }

            /// <summary>
            /// Orders by depth ascending, then texture name, so sprites with equal depth that share
            /// a texture sit together and are drawn in one batch; X and then Y settle ties between
            /// otherwise equal sprites.
            /// </summary>
            public class Comparer : IComparer<Sprite>
            {
                public int Compare(Sprite a, Sprite b)
                {
                    int nDepth = a.Depth.CompareTo(b.Depth);
                    if (nDepth != 0)
                        return nDepth;

                    int nTexture = a.Texture.Name.CompareTo(b.Texture.Name);
                    if (nTexture != 0)
                        return nTexture;

                    int nX = a.Position.X.CompareTo(b.Position.X);
                    if (nX != 0)
                        return nX;

                    return a.Position.Y.CompareTo(b.Position.Y);
                }
            }
        }

        /// <summary>
        /// Fixed store of 8048 vertices for one track type or for shadows; NumVerts is its fill
        /// level, and Reset only rewinds it.
        /// </summary>
        private class Bucket
        {
            public VertexPositionColorTexture[] Verts;
            public int NumVerts;
            public int Type;
            public Texture2D Texture;
            public Bucket(int type)
            {
                Verts = new VertexPositionColorTexture[8048];
                Type = type;
                NumVerts = 0;
            }
            public void Reset()
            {
                NumVerts = 0;
            }
        }
        /// <summary>
        /// Slice of _ribbonVertices for one ribbon: its first index and its vertex count.
        /// </summary>
        private struct RibbonEntry
        {
            public int _firstVertex;
            public int _numVerts;
        }

    }
}
