/*
 * Collects colored line segments and points into fixed arrays between Begin and End, then draws
 * them with a BasicEffect. Begin resets the counts and stores the view and projection. Each
 * DrawLine or DrawVertex call transforms its 2D input on the CPU by a matrix built from the view.
 * End submits everything with depth testing off, then turns it back on. LoadContent must run
 * first, because Begin and End use the device and effect it stores.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Pelleza
{
    /// <summary>
    /// Provides an interface to draw arbitrary lines.
    /// This is intended to provide debug capabilities
    /// by allowing drawing information such as bounding
    /// volumns or spatial regions.
    /// </summary>
    public class LineRenderer
    {
        /// <summary>
        /// Each line takes two slots, so capacity is 10000 lines and 20000 points per Begin;
        /// writing past that throws IndexOutOfRangeException.
        /// </summary>
        private VertexPositionColor[] verts = new VertexPositionColor[20000];
        private VertexPositionColor[] points = new VertexPositionColor[20000];

        private int numLines;
        private int numPoints;
        private VertexDeclaration vertexDecl;
        private BasicEffect basicEffect;

        private GraphicsDevice device;

        private float halfScreenWidth;
        private float halfScreenHeight;

        // Current transform
        private Matrix _viewMatrix;
        private Matrix _projMatrix;
        private Vector3 _cameraPosition;


        public LineRenderer()
        {
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            basicEffect = new BasicEffect(device, null);
            vertexDecl = new VertexDeclaration(
                device, VertexPositionColor.VertexElements);
            this.device = device;
        }

        public void UnloadContent(ContentManager content)
        {
        }

        public void Begin(Matrix view, Matrix proj)
        {
            numLines = 0;
            numPoints = 0;
            halfScreenWidth = device.Viewport.Width / 2.0f;
            halfScreenHeight = device.Viewport.Height / 2.0f;

            _projMatrix = proj;
            _viewMatrix = view;
        }

        public void DrawLine(Vector2 v1, Vector2 v2, Color color)
        {
            // The inverse view keeps its rotation and scale but takes the view's own translation;
            // vertices are stored already transformed, which is why End uses identity View and
            // World.
            Matrix m = Matrix.Invert(_viewMatrix);
            m.Translation = _viewMatrix.Translation;
            verts[numLines * 2].Position = Vector3.Transform(new Vector3(v1.X, v1.Y, 0), m);
            verts[numLines * 2 + 1].Position = Vector3.Transform(new Vector3(v2.X, v2.Y, 0), m);
            verts[numLines * 2].Color = color;
            verts[numLines * 2 + 1].Color = color;
            numLines++;
        }

        public void DrawLine(Vector2 v1, Vector2 v2, Color color, int layer)
        {
            // The layer is turned into a depth by the track instance and used as z for both ends.
            float z = Track.Instance.GetLayerDepth(layer);
            DrawLine(v1, v2, color, z);
        }

        private void DrawLine(Vector2 v1, Vector2 v2, Color color, float depth)
        {
            Matrix m = Matrix.Invert(_viewMatrix);
            m.Translation = _viewMatrix.Translation;
            verts[numLines * 2].Position = Vector3.Transform(new Vector3(v1.X, v1.Y, depth), m);
            verts[numLines * 2 + 1].Position = Vector3.Transform(new Vector3(v2.X, v2.Y, depth), m);
            verts[numLines * 2].Color = color;
            verts[numLines * 2 + 1].Color = color;
            numLines++;
        }

        public void DrawVertex(Vector2 v, Color color)
        {
            Matrix m = Matrix.Invert(_viewMatrix);
            m.Translation = _viewMatrix.Translation;
            // Points always sit at z 0, unlike lines drawn with a layer.
            float z = 0;
            points[numPoints].Position = Vector3.Transform(new Vector3(v.X, v.Y, z), m);
            points[numPoints].Color = color;
            numPoints++;
        }

        public void End()
        {
            // With no lines nothing is drawn, including any queued points.
            if (numLines == 0)
                return;

            // The point size affects only the point list drawn below.
            device.RenderState.PointSize = 20;
            device.RenderState.PointSpriteEnable = false;
            // Depth testing is off so the lines draw over other geometry; afterwards it is set to
            // true whatever it was before.
            device.RenderState.DepthBufferEnable = false;
            device.VertexDeclaration = vertexDecl;

            basicEffect.Begin();
            // Projection is the only matrix applied on the GPU, because positions were already
            // transformed when they were added.
            basicEffect.Projection = _projMatrix;
            basicEffect.World = Matrix.Identity;
            basicEffect.View = Matrix.Identity;
            basicEffect.LightingEnabled = false;
            basicEffect.VertexColorEnabled = true;
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();

                // numLines is the primitive count, and LineList reads two vertices per primitive
                // from verts.
                device.DrawUserPrimitives(PrimitiveType.LineList, verts, 0, numLines);

                if (numPoints > 0)
                    device.DrawUserPrimitives(PrimitiveType.PointList, points, 0, numPoints);

                pass.End();
            }
            basicEffect.End();
            device.RenderState.DepthBufferEnable = true;
        }
    }
}
