/*
 * A track object drawn as a textured sprite that can slide along a segment, spin and step through
 * a frame strip. Update advances three pieces of state in turn: the offset along the first two
 * track points, the accumulated spin, and the frame index. It then rebuilds the collision box from
 * them. Draw reads the same state, adding the offset to Position and the spin to Rotation.
 * OnRegister loads the texture and adds the sprite to the RenderManager, and OnUnregister removes
 * it. The segment's travel time is recomputed lazily whenever the track may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Pelleza
{
    /// <summary>
    /// Sprite that can sit still, slide between the first two points of its position track, spin
    /// and play a frame strip.
    /// </summary>
    public class TrackSprite : TrackObject, IRenderable
    {
        string _textureName;
        Texture2D _texture;
        Vector2 _position;
        Vector2 _size;
        float _rotation;
        /// <summary>
        /// Animated offset from _position; it is zero whenever the track has fewer than two points.
        /// </summary>
        Vector2 _localPosition = Vector2.Zero;
        /// <summary>
        /// 1 runs from track point 0 to point 1, and -1 runs back; only Loop_Back flips it.
        /// </summary>
        int _direction = 1;
        List<Vector2> _positionTrack = new List<Vector2>();
        float _moveSpeed;
        float _rotationSpeed;
        float _localRotation;
        /// <summary>
        /// Seconds elapsed along the current pass of the segment.
        /// </summary>
        float _time;
        /// <summary>
        /// Seconds one pass takes, set by UpdatePositionKeys from distance over speed.
        /// </summary>
        float _totalTime;
        /// <summary>
        /// Starts true so the first Update computes _totalTime.
        /// </summary>
        bool _positionKeysDirty = true;

        public enum Looping { None, Repeat, Loop_Back };
        Looping _loopingType;
        int _numFrames;
        int _frameWidth;
        int _frameHeight;
        float _timePerFrame = 1.0f;
        bool _frameAnimationEnabled;
        float _lastFrameUpdateTime;
        /// <summary>
        /// Seconds into the current frame cycle, wrapped by UpdateFrameAnimation.
        /// </summary>
        float _frameAnimationTime;
        /// <summary>
        /// Index handed to the renderer's framed DrawSprite overload.
        /// </summary>
        int _currentFrame;

        public int NumFrames
        {
            get { return _numFrames; }
            set { _numFrames = value; }
        }
        public float TimePerFrame
        {
            get { return _timePerFrame; }
            set { _timePerFrame = value; }
        }
        public int FrameWidth
        {
            get { return _frameWidth; }
            set { _frameWidth = value; }
        }
        public int FrameHeight
        {
            get { return _frameHeight; }
            set { _frameHeight = value; }
        }
        public Looping LoopingType
        {
            get { return _loopingType; }
            set { _loopingType = value; }
        }
        public List<Vector2> PositionTrack
        {
            // Any access through the getter marks the keys dirty, because the caller may change
            // the list.
            get { _positionKeysDirty = true;  return _positionTrack; }
        }
        public float MoveSpeed
        {
            get { return _moveSpeed; }
            set { _moveSpeed = value; }
        }
        public float RotationSpeed
        {
            get { return _rotationSpeed; }
            set { _rotationSpeed = value; }
        }

        /// <summary>
        /// Setting the name loads the texture at once through RenderManager.Instance.Content, so
        /// that content manager must already be available, including when the data constructor
        /// runs.
        /// </summary>
        public string TextureName { get { return _textureName; } set { _textureName = value; LoadTexture(); } }
        public Vector2 Position
        {
            set
            {
                _position = value;
                // Entry 0 of the track is the start offset and is forced to zero, so motion is
                // relative to Position.
                if (_positionTrack.Count == 0)
                    _positionTrack.Add(Vector2.Zero);
                _positionTrack[0] = Vector2.Zero;
                UpdateBBOX();
            }
            get { return _position; }
        }
        public Vector2 Size
        {
            set { _size = value; UpdateBBOX(); }
            get { return _size; }
        }
        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; UpdateBBOX();}
        }

        public TrackSprite()
        {
            _bbox = new CollisionBox();
        }

        public TrackSprite(TrackData.Sprite data) : this()
        {
            this.Layer = data.Layer;
            this.Size = data.Size;
            this.TextureName = data.TextureName;
            this.Rotation = data.Rotation;
            this.RotationSpeed = data.RotationSpeed;
            this.Position = data.Position;
            this.MoveSpeed = data.MoveSpeed;
            // The cast follows declaration order: 0 is None, 1 is Repeat and 2 is Loop_Back.
            this.LoopingType = (Looping)data.LoopingType;
            // The copied track replaces the one Position just set up, so its first entry is
            // whatever the data holds.
            _positionTrack = new List<Vector2>(data.PositionTrack);

            NumFrames = data.NumFrames;
            FrameWidth = data.FrameWidth;
            FrameHeight = data.FrameHeight;
            TimePerFrame = data.TimePerFrame;
        }

        /// <summary>
        /// Copies the configuration only; the copy keeps its own fresh animation state (time,
        /// direction, offset, spin, frame) and shares the same texture object. The copy must be a
        /// TrackSprite, since the as-cast yields null for any other type and the first assignment
        /// then throws.
        /// </summary>
        public override void CopyTo(TrackObject copy)
        {
            base.CopyTo(copy);
            TrackSprite newSprite = copy as TrackSprite;
            newSprite._size = _size;
            newSprite._position = _position;
            newSprite._textureName = _textureName;
            newSprite._texture = _texture;
            newSprite._rotation = _rotation;
            // A new list, so later edits to one sprite's track do not change the other's.
            newSprite._positionTrack = new List<Vector2>(_positionTrack);
            newSprite._rotationSpeed = _rotationSpeed;
            newSprite._moveSpeed = _moveSpeed;

            newSprite._loopingType = _loopingType;
            newSprite._numFrames = _numFrames;
            newSprite._frameWidth = _frameWidth;
            newSprite._frameHeight = _frameHeight;
            newSprite._timePerFrame = _timePerFrame;
        }

        public override TrackObject Clone()
        {
            // The parameterless constructor avoids a texture load; CopyTo then hands over the
            // existing texture reference.
            TrackSprite newSprite = new TrackSprite();
            CopyTo(newSprite);
            return newSprite;
        }


        public override void Move(Vector2 Delta)
        {
            base.Move(Delta);
            // Goes through the Position setter, which resets track entry 0 and refreshes the box.
            Position += Delta;
        }

        public override void OnRegister()
        {
            LoadTexture();
            this.UpdateBBOX();
            RenderManager.Instance.AddObject(this);
        }

        void UpdateBBOX()
        {
            // The box is centred on the animated position and then rotated by the sprite's total
            // angle.
            Vector2 min = _localPosition + Position - Size * 0.5f;
            Vector2 max = _localPosition + Position + Size * 0.5f;
            _bbox.Min = min;
            _bbox.Max = max;
            _bbox.ApplyRotation(_rotation + _localRotation);
        }

        public override void OnUnregister()
        {
            RenderManager.Instance.RemoveObject(this);
        }

        public override bool Pick(Vector2 Position)
        {
            return base.Pick(Position);
        }

        /// <summary>
        /// Position and rotation are advanced before the box is rebuilt, so the box matches this
        /// frame's pose.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdatePosition(dt);
            UpdateRotation(dt);
            UpdateBBOX();


            // Draw uses the same NumFrames test to pick the framed or plain sprite call.
            if (NumFrames > 0)
            {
                UpdateFrameAnimation(dt);
            }

            base.Update(gameTime);
        }

        private void UpdateFrameAnimation(float dt)
        {
            _frameAnimationTime += dt;
            // Wraps time into one cycle, e.g. 4 frames at 0.25 s give a 1 s cycle.
            if (_frameAnimationTime > _numFrames * _timePerFrame)
            {
                _frameAnimationTime -= _numFrames * _timePerFrame;
            }
            // For example, 0.6 s at 0.25 s per frame gives frame 2.
            _currentFrame = (int)(_frameAnimationTime / _timePerFrame);
            // Guards against float rounding landing exactly on the frame count.
            if (_currentFrame >= _numFrames)
            {
                _currentFrame = 0;
            }
        }

        void UpdateRotation(float dt)
        {
            _localRotation += _rotationSpeed * dt;
        }

        void UpdatePositionKeys()
        {
            // Only the first two points are used; the travel time is distance over speed.
            if (_positionTrack.Count < 2)
                return;

            // For example, from (0,0) to (30,40) at 10 units per second gives 50 / 10 = 5 seconds.
            float distance = (_positionTrack[1] - _positionTrack[0]).Length();
            // A zero move speed gives an infinite or NaN travel time.
            _totalTime = distance / _moveSpeed;

        }

        void UpdatePosition(float dt)
        {
            if (_positionTrack.Count < 2)
            {
                // With fewer than two points the sprite stays at its base position.
                _localPosition = Vector2.Zero;
                return;
            }
            if (_positionKeysDirty)
            {
                UpdatePositionKeys();
                _positionKeysDirty = false;
            }

            _time += dt;
            // With Repeat, a 5 s pass that reaches 5.2 s restarts at 0.2 s, back near point 0.
            if (_time > _totalTime)
            {
                if (_loopingType == Looping.Repeat)
                {
                    _time -= _totalTime;
                }
                else if (_loopingType == Looping.None)
                {
                    // With no looping the sprite stops at the end point.
                    _time = _totalTime;
                }
                else if (_loopingType == Looping.Loop_Back)
                {
                    // Loop_Back carries the overshoot and reverses direction, so the same time
                    // runs back along the segment.
                    _time -= _totalTime;
                    // For example, 5.2 s on a 5 s pass becomes 0.2 s with direction -1, so the
                    // lerp factor is 1 - 0.04 = 0.96, just short of point 1 and heading back.
                    _direction = -_direction;
                }
            }

            if (_direction == 1)
            {
                // The lerp factor is the fraction of the pass completed, from 0 at point 0 to 1 at
                // point 1.
                _localPosition = Vector2.Lerp(_positionTrack[0], _positionTrack[1], _time / _totalTime);
            }
            else
            {
                _localPosition = Vector2.Lerp(_positionTrack[0], _positionTrack[1], 1.0f - (_time / _totalTime));
            }
        }

        #region IRenderable Members

        public void Draw(IRenderer renderer)
        {
            if (NumFrames > 0)
            {
                // The frame size and index let the renderer pick one cell of the strip.
                renderer.DrawSprite(Layer, _texture, Position + _localPosition, Size, _rotation + _localRotation, FrameWidth, FrameHeight, _currentFrame);
            }
            else
            {
                renderer.DrawSprite(Layer, _texture, Position + _localPosition, Size, _rotation + _localRotation);
            }
        }

        public float Depth
        {
            // Depth comes from the sprite's layer in the shared Track instance, so the layer index
            // must exist there.
            get { return Track.Instance.Layers[_layer].Depth; }
        }

        public CollisionBox WorldClippingBox
        {
            // This is the same box UpdateBBOX keeps current, including the animated offset and
            // rotation.
            get { return _bbox; }
        }

        #endregion

        void LoadTexture()
        {
            // Texture names are resolved under the Images folder of the render manager's content.
            _texture = RenderManager.Instance.Content.Load<Texture2D>("Images\\" + _textureName );
        }
    }
}
