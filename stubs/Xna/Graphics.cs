// Stand-in for Microsoft XNA Framework 3.1: graphics types (Microsoft.Xna.Framework.Graphics); only text is really drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        private byte _r, _g, _b, _a;

        public Color(byte r, byte g, byte b, byte a) { _r = r; _g = g; _b = b; _a = a; }
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a)) { }
        public Color(Vector4 vector) : this(vector.X, vector.Y, vector.Z, vector.W) { }

        private static byte ToByte(float value) { return (byte)(MathHelper.Clamp(value, 0, 1) * 255f + 0.5f); }

        public byte R { get { return _r; } }
        public byte G { get { return _g; } }
        public byte B { get { return _b; } }
        public byte A { get { return _a; } }

        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color Green { get { return new Color(0, 128, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
        public static Color LightBlue { get { return new Color(173, 216, 230, 255); } }
        public static Color LightGreen { get { return new Color(144, 238, 144, 255); } }

        public static bool operator ==(Color a, Color b) { return a._r == b._r && a._g == b._g && a._b == b._b && a._a == b._a; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public bool Equals(Color other) { return this == other; }
        public override bool Equals(object obj) { return obj is Color && this == (Color)obj; }
        public override int GetHashCode() { return (_r << 24) | (_g << 16) | (_b << 8) | _a; }

        internal System.Drawing.Color ToDrawing() { return System.Drawing.Color.FromArgb(_a, _r, _g, _b); }
    }

    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2, Stencil = 4 }
    public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum TextureAddressMode { Wrap = 1, Mirror, Clamp, Border, MirrorOnce }
    public enum CullMode { None = 1, CullClockwiseFace, CullCounterClockwiseFace }
    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    [Flags]
    public enum TextureUsage { None = 0, AutoGenerateMipMap = 0x400 }
    public enum SurfaceFormat { Color = 1 }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public CullMode CullMode { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public float PointSize { get; set; }
        public bool PointSpriteEnable { get; set; }
    }

    public class SamplerState
    {
        public TextureAddressMode AddressU { get; set; }
        public TextureAddressMode AddressV { get; set; }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] _states = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < _states.Length; i++)
                _states[i] = new SamplerState();
        }

        public SamplerState this[int index] { get { return _states[index]; } }
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements = new VertexElement[2];
    }

    public struct VertexPositionColorTexture
    {
        public Vector3 Position;
        public Color Color;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements = new VertexElement[3];
    }

    /// <summary>Owns a System.Drawing back buffer of the preferred size; 3D drawing is a no-op.</summary>
    public class GraphicsDevice : IDisposable
    {
        internal Bitmap BackBuffer;
        internal System.Drawing.Graphics Canvas;

        internal GraphicsDevice(int width, int height)
        {
            RenderState = new RenderState();
            SamplerStates = new SamplerStateCollection();
            BackBuffer = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
            Canvas = System.Drawing.Graphics.FromImage(BackBuffer);
            Canvas.TextRenderingHint = TextRenderingHint.AntiAlias;
            Canvas.Clear(System.Drawing.Color.Black);
            Viewport = new Viewport { X = 0, Y = 0, Width = width, Height = height };
        }

        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; private set; }
        public SamplerStateCollection SamplerStates { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        public void Clear(Color color)
        {
            Canvas.Clear(color.ToDrawing());
        }

        /// <summary>
        /// Only the Target flag has an effect in this stub. Depth and stencil are ignored because
        /// no such buffers exist here, whereas XNA's Clear also resets them when their flags are
        /// set.
        /// </summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
            if ((options & ClearOptions.Target) != 0)
                Clear(color);
        }

        /// <summary>
        /// Both primitive calls ignore every argument and draw nothing, unlike XNA, which renders
        /// the vertices with the current vertex declaration and effect.
        /// </summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
                                                 int[] indexData, int indexOffset, int primitiveCount) where T : struct { }

        public void Dispose()
        {
            Canvas.Dispose();
            BackBuffer.Dispose();
        }
    }

    public class Texture2D : IDisposable
    {
        /// <summary>
        /// Only the size is kept; levels, usage and format are ignored, and SetData discards the
        /// pixels, whereas an XNA texture stores them on the device.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            Width = width;
            Height = height;
        }

        public string Name { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public void SetData<T>(T[] data) where T : struct { }

        public void Dispose() { }
    }

    /// <summary>A placeholder font: every character is CharWidth wide, every line LineSpacing high.</summary>
    public class SpriteFont
    {
        internal const int CharWidth = 12;

        internal SpriteFont() { LineSpacing = 24; }

        public int LineSpacing { get; set; }

        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * CharWidth, lines.Length * LineSpacing);
        }
    }

    /// <summary>Sprites draw nothing; text is drawn into the back buffer and recorded in DrawnText.</summary>
    public class SpriteBatch
    {
        /// <summary>Every string drawn since the game last started a Draw.</summary>
        internal static readonly List<string> DrawnText = new List<string>();

        private static readonly Dictionary<int, Font> Fonts = new Dictionary<int, Font>();
        private readonly GraphicsDevice _device;
        private bool _inBeginEnd;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            _device = graphicsDevice;
        }

        public void Begin() { Begin(SpriteBlendMode.AlphaBlend); }

        public void Begin(SpriteBlendMode blendMode)
        {
            if (_inBeginEnd) throw new InvalidOperationException("End must be called before Begin can be called again.");
            _inBeginEnd = true;
        }

        public void End()
        {
            if (!_inBeginEnd) throw new InvalidOperationException("Begin must be called before End.");
            _inBeginEnd = false;
        }

        /// <summary>
        /// Texture draws only check that Begin was called and then paint nothing, where XNA draws
        /// the sprite.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { CheckInBatch(); }
        public void Draw(Texture2D texture, Vector2 position, Color color) { CheckInBatch(); }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
                         Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            CheckInBatch();
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            DrawText(spriteFont, text, position, color, 0, Vector2.Zero, new Vector2(1, 1));
        }

        /// <summary>
        /// The effects and layerDepth arguments are dropped here, so text is never flipped or
        /// depth-sorted as XNA's SpriteBatch would do.
        /// </summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
                               Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawText(spriteFont, text, position, color, rotation, origin, new Vector2(scale, scale));
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
                               Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            DrawText(spriteFont, text, position, color, rotation, origin, scale);
        }

        private void CheckInBatch()
        {
            if (!_inBeginEnd) throw new InvalidOperationException("Begin must be called before Draw.");
        }

        /// <summary>Draws at position - origin * scale (rotated about position), one line per LineSpacing.</summary>
        private void DrawText(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale)
        {
            // Text is painted into the back buffer at once, whereas XNA's SpriteBatch in its
            // default deferred mode queues it and draws it at End.
            CheckInBatch();
            DrawnText.Add(text);

            System.Drawing.Graphics g = _device.Canvas;
            if (g == null || color.A == 0 || !(Math.Abs(scale.X) > 1e-6f) || !(Math.Abs(scale.Y) > 1e-6f))
                return;
            GraphicsState saved = g.Save();
            try
            {
                g.TranslateTransform(position.X, position.Y);
                g.RotateTransform(rotation * 180f / (float)Math.PI);
                g.ScaleTransform(scale.X, scale.Y);
                using (SolidBrush brush = new SolidBrush(color.ToDrawing()))
                {
                    string[] lines = text.Replace("\r", "").Split('\n');
                    for (int i = 0; i < lines.Length; i++)
                        g.DrawString(lines[i], FontFor(font.LineSpacing), brush, -origin.X, -origin.Y + i * font.LineSpacing,
                                     StringFormat.GenericTypographic);
                }
            }
            finally
            {
                g.Restore(saved);
            }
        }

        private static Font FontFor(int lineSpacing)
        {
            Font font;
            if (!Fonts.TryGetValue(lineSpacing, out font))
            {
                font = new Font(FontFamily.GenericMonospace, Math.Max(1, lineSpacing * 0.8f), GraphicsUnit.Pixel);
                Fonts.Add(lineSpacing, font);
            }
            return font;
        }
    }

    public class EffectPool { }

    public class EffectPass
    {
        internal EffectPass() { }

        /// <summary>
        /// Pass and effect Begin/End do nothing in this stub; in XNA they apply the shader and its
        /// parameters to the device.
        /// </summary>
        public void Begin() { }
        public void End() { }
    }

    public class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly EffectPass[] _passes = { new EffectPass() };

        internal EffectPassCollection() { }

        public IEnumerator<EffectPass> GetEnumerator() { return ((IEnumerable<EffectPass>)_passes).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectTechnique
    {
        internal EffectTechnique() { Passes = new EffectPassCollection(); }

        public EffectPassCollection Passes { get; private set; }
    }

    public class Effect
    {
        internal Effect() { CurrentTechnique = new EffectTechnique(); }

        public EffectTechnique CurrentTechnique { get; set; }
        public void Begin() { }
        public void End() { }
    }

    public class BasicEffect : Effect
    {
        /// <summary>
        /// The device and pool are ignored and no shader is built, so setting these properties
        /// changes nothing that is drawn.
        /// </summary>
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) { }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }
        public float Alpha { get; set; }
    }

    public class ModelBoneCollection
    {
        internal ModelBoneCollection() { }

        /// <summary>
        /// Always reports one bone, where an XNA model has as many bones as its content defines.
        /// </summary>
        public int Count { get { return 1; } }
    }

    /// <summary>Never loaded here (ContentManager has no models); one root bone at identity.</summary>
    public class Model
    {
        internal Model() { Bones = new ModelBoneCollection(); }

        public ModelBoneCollection Bones { get; private set; }

        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
                destinationBoneTransforms[i] = Matrix.Identity;
        }
    }
}
