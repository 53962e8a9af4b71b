/*
 * A rectangular track region that stores a gravity vector and draws itself through the render
 * manager. The textures and the animation phase are static and shared by every instance. Only an
 * instance whose id is 0 advances the phase in Update and loads the textures in OnRegister. Draw
 * rotates the gravity sprite to point along the gravity vector, or draws a separate texture when
 * gravity is zero.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza
{
    public class GravityTrigger : TrackObject, IRenderable
    {
        private Vector2 _gravity;
        private static Texture2D _texture;
        private static Texture2D _zeroGTexture;
        /// <summary>
        /// Number of currently registered triggers; each OnRegister takes the current value as the
        /// new id, and OnUnregister lowers it.
        /// </summary>
        private static int _count = 0;
        private int _id;
        private static float _animation = 0;

        public Vector2 Gravity
        {
            get { return _gravity; }
            set { _gravity = value; }
        }

        public Vector2 Size
        {
            get { return new Vector2(_bbox.Width, _bbox.Height); }
            // Inflate receives the difference between the new and the current size; for example,
            // changing the width from 10 to 14 passes 4.
            set { float width = _bbox.Width, height = _bbox.Height; _bbox.Inflate((value.X - width), (value.Y - height)); }
        }
     
        public GravityTrigger(Vector2 p1, Vector2 p2)
        {
            _bbox = new CollisionBox(p1, p2);
            // Default gravity points straight down along negative Y.
            _gravity = new Vector2(0.0f, -1.0f);
        }

        public GravityTrigger(TrackData.Trigger data)
        {
            _bbox = new CollisionBox(data.Min, data.Max);
            this.Layer = data.Layer;
            _gravity = new Vector2(data.Attribute.X, data.Attribute.Y);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_id == 0)
            {
                // The phase advances by 2 per second and wraps back into 0..1, so it cycles every
                // half second; for example, 0.9 plus 0.2 gives 1.1, which wraps to 0.1.
                _animation += (float)gameTime.ElapsedGameTime.TotalSeconds * 2.0f;
                if (_animation > 1.0f)
                    _animation--;
            }
        }

        public override void OnRegister()
        {
            base.OnRegister();
            _id = _count++;
           
            RenderManager.Instance.AddObject(this);
            if (_id == 0)
            {
                ContentManager content = RenderManager.Instance.Content;
                // Only the id-0 registration loads the shared textures; later instances reuse the
                // static fields.
                _texture = content.Load<Texture2D>("Images\\gravity");
                _zeroGTexture = content.Load<Texture2D>("Images\\gravity0");
            }
        }

        public override void OnUnregister()
        {
            base.OnUnregister();
            _id = -1;
            _count--;
            RenderManager.Instance.RemoveObject(this);
        }

        #region IRenderable Members

        public float Depth
        {
            get { return 0; }
        }

        public CollisionBox WorldClippingBox
        {
            get { return _bbox; }
        }

        public void Draw(IRenderer renderer)
        {
            float angle = 0.0f;
            if (_gravity != Vector2.Zero)
            {
                Vector2 dir = _gravity;
                dir.Normalize();
                // Angle in radians from the positive X axis; for example, gravity (0,-1) gives
                // -π/2.
                angle = (float)Math.Atan2(dir.Y, dir.X);

                renderer.DrawSprite(_texture, _bbox, angle, _animation);
            }
            else
            {
                renderer.DrawSprite(_zeroGTexture, _bbox, 0.0f, 0.0f);
            }

        }
        #endregion
    }
}
