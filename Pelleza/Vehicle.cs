/*
 * Simulates one car as a two-particle body. Each Update wraps it horizontally, updates per-wheel
 * collision layers, kill and gravity triggers and checkpoint progress from Track.Instance, then
 * applies drive, boost, roll, friction and gravity before the Body integrates.
 * OnSatisfyConstraints, hooked to the Body's satisfyConstraintsEvent, pushes each wheel out of
 * contacts and records ground state, which the next Update reads for drive force and wheel spin.
 * Draw renders the chassis, wheels and boost ribbon from the same particles. State changes reach
 * listeners through PlayerEventHandler. Reset builds the particles, so it runs in the constructor
 * before anything indexes Particles.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using System;
using System.Collections.Generic;


#endregion
namespace Pelleza
{
    public class Vehicle : TrackObject, IRenderable
    {
        #region Events
        public delegate void PlayerEventDelegate(Vehicle sender, PlayerEventArgs e);
        /// <summary>
        /// Raised through InvokeEvent for checkpoints, wrong checkpoints, deaths, resets,
        /// retirement, direction changes and braking, and on each Update with the boost and speed
        /// values; with no subscriber the events are dropped.
        /// </summary>
        public event PlayerEventDelegate PlayerEventHandler;
        #endregion
        #region Properties

        /// <summary>
        /// When true, Draw overwrites Alpha with 0.4, and the value stays 0.4 after clearing this
        /// flag until Alpha is set again.
        /// </summary>
        public bool IsGhost
        {
            get { return _isGhost; }
            set { _isGhost = value; }
        }
        /// <summary>
        /// Flattens each particle into three consecutive vectors: position, old position and
        /// accumulated forces. A two-particle car yields six entries, which SetSyncData reads back
        /// in the same order.
        /// </summary>
        public VehicleSyncData GetSyncData()
        {
            VehicleSyncData syncData = new VehicleSyncData();
            syncData.Data = new List<Vector2>();


            for (int i = 0; i < Particles.Count; i++)
            {
                syncData.Data.Add(Particles[i].Position);
                syncData.Data.Add(Particles[i].OldPosition);
                syncData.Data.Add(Particles[i].Forces);
            }
            return syncData;
        }
        /// <summary>
        /// The data must hold three entries per current particle or indexing throws. Restoring
        /// OldPosition with Position keeps the position difference that Update treats as velocity.
        /// </summary>
        public void SetSyncData(VehicleSyncData syncData)
        {
            int index = 0;
            for(int i = 0; i < _body.Particles.Count; i++)
            {
                Body.Particle particle = _body.Particles[i];
                particle.Position = syncData.Data[index++];
                particle.OldPosition = syncData.Data[index++];
                particle.Forces = syncData.Data[index++];
            }
        }
        public bool SaveGhost
        {
            get 
            {
                return _saveGhostData; 
            }
            set 
            { 
                _saveGhostData = value; 
            }
        }

        public GhostData GhostData
        {
            get { return _ghostData; }
        }

        /// <summary>
        /// Write-only input. Update turns it into drive force only when the previous physics step
        /// found ground contact. In the air, values of 0.9 or more spin the wheels instead.
        /// </summary>
        public float Throttle
        {
            set { _throttle = value; }
        }
        /// <summary>
        /// Write-only input, multiplied by RollForce and applied in opposite directions to the two
        /// particles along the normal.
        /// </summary>
        public float Roll
        {
            set { _roll = value; }
        }
        /// <summary>
        /// Setting true also sets _boostTrigger to 1, the value sent with OnUpdateBoost while
        /// boosting. Setting false leaves _boostTrigger as it is.
        /// </summary>
        public bool UseBoost
        {
            set
            {
                _useBoost = value;
                if (_useBoost)
                {
                    _boostTrigger = 1.0f;
                }
            }
        }

        #endregion
        #region IRenderable Members
        /// <summary>
        /// Uses the smoothed direction floats rather than the integer directions, so sprites shrink
        /// and mirror gradually during a flip. The ribbon is advanced or faded here, once per draw.
        /// </summary>
        public void Draw(IRenderer renderer)
        {
            SpriteEffects effect = SpriteEffects.None;
            // A negative smoothed X direction maps to a vertical flip, and a negative smoothed Y
            // direction maps to a horizontal flip.
            if (_fDirX < 0)
            {
                effect = effect | SpriteEffects.FlipVertically;
            }
            if (_fDirY < 0)
            {
                effect = effect | SpriteEffects.FlipHorizontally;
            }

            if (_isGhost)
            {
                Alpha = 0.4f;
            }
            Color c = new Color(new Vector4(1.0f, 1.0f, 1.0f, Alpha));

            // Dead cars are tinted grey but keep the current alpha.
            if (_dead)
            {
                c = new Color(new Vector4(0.2f, 0.2f, 0.2f, Alpha));
            }
            // The chassis is centred 12 units from the axle midpoint along _normal, whose sign
            // follows DirY after Update.
            Vector2 pos = Vector2.Lerp(Particles[0].Position, Particles[1].Position, 0.5f) + _normal * 12;
            // The magnitudes scale the sprite size. After a flip from 1 to -1, _fDirX goes 0.8,
            // 0.62 and so on, so the chassis width is first 65*0.8=52, narrows toward zero near
            // the sign change, then widens again.
            float fDirX = Math.Abs(_fDirX);
            float fDirY = Math.Abs(_fDirY);
            renderer.DrawSprite(_chassisTexture, pos, new Vector2(65 * fDirX, 37 * fDirY), _spriteAngle, _depth, c, effect);

            for (int i = 0; i < 2; i++)
            {
                // The wheels use the chassis depth plus WheelDepthOffset (0.05), which orders
                // them relative to the chassis.
                renderer.DrawSprite(_wheelTexture, Particles[i].Position, 
                    new Vector2(_wheelRadius * 2 * fDirX, _wheelRadius * 2 * fDirY), 
                    _wheelAngle[i], 
                    _depth + WheelDepthOffset, c, effect);
            }

            // The index passed at construction selects the ribbon colour here and the chassis
            // texture in OnRegister, so it must be valid for both tables.
            _ribbon.Color = Constants.PlayerRibbonColors[_index];
            _ribbon.Radius = 6;

            Vector2 drawPos = pos;
            // Unit vector from particle 1 toward particle 0. It is reversed when DirX is negative,
            // so it points behind the car for either driving direction.
            Vector2 towardsTheRear = -Vector2.Normalize(Particles[1].Position - Particles[0].Position);

            if (_dirX < 0)
            {
                towardsTheRear = -towardsTheRear;
            }

            // _boostStrength is 1 while boosting and then falls by dt per Update. The trail
            // therefore keeps growing for about half a second after boost ends, then fades.
            if (_boostStrength > 0.5f)
            {
                _ribbon.Update(drawPos + (towardsTheRear * 20), Vector2.Zero);
            }
            else
            {
                _ribbon.Fade(drawPos + (towardsTheRear * 20), Vector2.Zero);
            }
        }
        public float Depth
        {
            set
            {
                _depth = value;
            }
            get
            {
                return _depth;
            }
        }


        public CollisionBox WorldClippingBox
        {
            get { return _bbox; }
        }
        #endregion

        private GhostData _ghostData = new GhostData();
        private int _index;
        private string _name;
        private bool _saveGhostData;
        private bool _onGround;
        private bool _useBoost;
        /// <summary>
        /// Per-particle contact flags. Update clears them before integration and
        /// OnSatisfyConstraints sets them, so they describe the latest physics step.
        /// </summary>
        private bool[] _wheelOnGround = new bool[2];

        private float _angle;
        /// <summary>
        /// Indices of the leading and trailing particles. The DirX setter swaps them, so with DirX
        /// negative particle 0 is the front.
        /// </summary>
        private int _frontWheelIndex;
        private int _backWheelIndex;
        /// <summary>
        /// The integer directions are the logical facing; the float copies ease 10% toward them on
        /// each Update and are used only for drawing.
        /// </summary>
        private int _dirX = 1;
        private float _fDirX = 1;
        private int _dirY = 1;
        private float _fDirY = 1;
        private int _score;
        private float _throttle;
        private float _roll;
        /// <summary>
        /// Starts at 80, is topped up by AddBoost to at most MaxBoost, and is raised to at least
        /// MinBoost by every Reset.
        /// </summary>
        private float _boost = 80;
        /// <summary>
        /// Throttle and boost forces are summed and then capped at MaxMoveForce. On the ground, 600
        /// throttle plus 600 boost gives 1200, which is cut to 800; in the air, boost alone gives
        /// 600.
        /// </summary>
        private const float MaxMoveForce = 800;
        private const float BoostForce = 600;
        private const float MoveForce = 600;   
        private const float RollForce = 650;
        /// <summary>
        /// Friction is velocity times these factors, where velocity is the per-step displacement of
        /// the front particle. Ground friction is added to air friction when grounded, giving 30
        /// times the displacement.
        /// </summary>
        private const float GroundFriction = 20;
        private const float AirFriction = 10;
        private const float GravityForce = 600;
        private const float BrakeFriction = 150;
        private const float MaxBoost = 250;
        private const float MinBoost = 40;
        private Vector2 _oldPosition;
        private Vector2 _velocity;
        private Vector2 _normal;
        private Texture2D _wheelTexture;
        private Texture2D _chassisTexture;
        private bool _dead;
        private float _spriteAngle;
        private int _lastCheckpointDirX = 1;
        private int _lastCheckpointDirY = 1;
        /// <summary>
        /// -1 means no checkpoint has been reached, which makes ResetToLastCheckpoint spawn at the
        /// track start point.
        /// </summary>
        private int _lastCheckpointIndex = -1;
        private int _nextCheckpointIndex;
        private int _lapNumber = -1;
        private List<TimeSpan> _lapTimes = new List<TimeSpan>();
        private TimeSpan _killTime = TimeSpan.Zero;
        /// <summary>
        /// TimeSpan.Zero means no lap has started, and Update then leaves _lapTime unchanged.
        /// </summary>
        private TimeSpan _lapStartTime = TimeSpan.Zero;
        private TimeSpan _bestLapTime = TimeSpan.Zero;
        private TimeSpan _totalTime = TimeSpan.Zero;
        private TimeSpan _lapTime = TimeSpan.Zero;
        private float _speed;
        private float _boostTrigger;
        private bool _retired;
        /// <summary>
        /// One collision layer per wheel particle, indexed like Particles. LayerTriggers move each
        /// wheel separately, and the body probe in Update uses the first wheel's layer.
        /// </summary>
        private List<int> _collisionLayers = new List<int>();
        private float[] _wheelSpeed = new float[2];

        /// <summary>
        /// WheelDistance is the offset from the spawn point to each particle, so the wheels start
        /// 52 units apart; WheelRadius serves both wheel collision and drawing.
        /// </summary>
        public static readonly float WheelRadius = 12;
        public static readonly float WheelDistance = 26;
        private float _wheelRadius = WheelRadius;
        private float _wheelDistance = WheelDistance;
        private Ribbon _ribbon = new Ribbon();
        private float _boostStrength;
        private CollisionBox[] _wheelBoundingBox = new CollisionBox[2];

        private float _alpha = 1.0f;

        public static float VehicleSpringLength = 10;
        public static float VehicleSpringStiffness = 5;

        const float SpringRestLength = 10;
        const float SpringK = 0.1f;
        const float SpringDamping = 0.01f;

        const float DefaultSuspensionLength = 5;

        const float WheelDepthOffset = 0.05f;

        private float _depth;

        private bool _isGhost = false;
        /// <summary>
        /// Holds the two wheel particles and the edge joining them. Reset clears and rebuilds both
        /// lists, so particle references held from before a reset no longer belong to the body.
        /// </summary>
        private Body _body = new Body();
        
        private float[] _wheelAngle = new float[2];
        private Vector2[] _groundNormal = new Vector2[2];

        /// <summary>
        /// Set back to downward GravityForce at the start of every Update. A GravityTrigger
        /// replaces it only while a wheel box touches that trigger.
        /// </summary>
        Vector2 _gravity = new Vector2(0, -GravityForce);

        public Vehicle(int index, Vector2 position, string name)
        {
            _index = index;

            _name = name;

            _nextCheckpointIndex = 0;
            // Reset below writes both slots by index, so they must exist before it runs.
            _collisionLayers.Add(0);
            _collisionLayers.Add(0);

            _angle = 0;
            _wheelOnGround[0] = false;
            _wheelOnGround[1] = false;

            _frontWheelIndex = 1;
            _backWheelIndex = 0;

            // Subscribed once here; Reset clears the Body's particle and constraint lists but does
            // not touch this subscription.
            _body.satisfyConstraintsEvent += new Body.SatisfyConstraintsDelegate(OnSatisfyConstraints);
            Reset(position, _dirX, _dirY);
            UpdateBBOX();
        }
        public float Alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }
        /// <summary>
        /// Rebuilt from the current particles. _bbox, a box from a 64-unit circle around the axle
        /// midpoint, is what WorldClippingBox returns. The wheel-radius boxes are tested against
        /// kill and gravity triggers in Update.
        /// </summary>
        private void UpdateBBOX()
        {
            _bbox = new CollisionBox();
            _bbox.CreateFromCircle(Position, 64);

            _wheelBoundingBox[0] = new CollisionBox(Particles[0].Position, _wheelRadius);
            _wheelBoundingBox[1] = new CollisionBox(Particles[1].Position, _wheelRadius);
        }
        /// <summary>
        /// Both the car and its ribbon are registered as separate render objects; OnUnregister
        /// removes both.
        /// </summary>
        public override void OnRegister()
        {
            _wheelTexture = RenderManager.Instance.Content.Load<Texture2D>(Constants.CarTextureBasePath + Constants.WheelTextureName);
            _chassisTexture = RenderManager.Instance.Content.Load<Texture2D>(Constants.CarTextureBasePath + Constants.ChassisTextureNames[_index]);
            RenderManager.Instance.AddObject(this);
            RenderManager.Instance.AddObject(_ribbon);
        }
        public override void OnUnregister()
        {
            RenderManager.Instance.RemoveObject(this);
            RenderManager.Instance.RemoveObject(_ribbon);
        }

        private Player _player;

        public Player Player
        {
            get { return _player; }
        }

        /// <summary>
        /// Takes the colour index and name from the player's profile.
        /// </summary>
        public Vehicle(Player player, Vector2 position) : this(player.Profile.ColorIndex, position, player.Profile.Name)
        {
            _player = player;
        }
        /// <summary>
        /// Uses the player's name but overrides the profile's colour index, which selects the
        /// chassis texture and ribbon colour.
        /// </summary>
        public Vehicle(Player player, Vector2 position, int colorIndex) : this(colorIndex, position, player.Profile.Name)
        {
            _player = player;
        }

        #region Public Properties
        public int Score
        {
            get { return _score; }
            set { _score = value; }
        }
        /// <summary>
        /// Setting true raises OnRetire each time, even when the car is already retired. Setting
        /// false raises nothing.
        /// </summary>
        public bool Retired
        {
            get { return _retired; }
            set 
            {
                _retired = value; 
                if (_retired)
                {
                    InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnRetire, null));
                }
            }
        }
        public float Speed
        {
            get { return _speed; }
        }
        public bool IsAlive
        {
            get { return !_dead; }
        }

        public Vector2 GetWheelPos(int i)
        {
            return Particles[i].Position;
        }
        public bool FrontWheelOnGround
        {
            get { return _wheelOnGround[_frontWheelIndex]; }
        }
        public bool RearWheelOnGround
        {
            get { return _wheelOnGround[_backWheelIndex]; }
        }
        public string Name
        {
            get { return _name; } 
        }
        public int Index
        {
            get { return 0; }
        }
        public float Boost
        {
            get { return _boost; }
        }
        /// <summary>
        /// Clamped only at MaxBoost; a negative value can take the boost below zero.
        /// </summary>
        public void AddBoost(float value)
        {
            _boost += value;
            if (_boost > MaxBoost)
            {
                _boost = MaxBoost;
            }
        }
        /// <summary>
        /// Returns the checkpoint just passed, wrapping backwards. With 5 checkpoints and 0
        /// expected next, it returns 4, which is also what it returns before any checkpoint is
        /// crossed.
        /// </summary>
        public int CurrentCheckpoint
        {
            get
            {
                if (_nextCheckpointIndex - 1 < 0)
                {
                    return Track.Instance.Checkpoints.Count - 1;
                }
                return _nextCheckpointIndex - 1;
            }
        }
        public List<TimeSpan> LapTimes
        {
            get { return _lapTimes; }
        }
        public TimeSpan LapTime
        {
            get 
            {
                return _lapTime;
            }
        }
        public TimeSpan TotalTime
        {
            get
            {
                return _totalTime;
            }
        }
        public TimeSpan BestLapTime
        {
            get
            {
                return _bestLapTime;
            }
        }
        public float Angle
        {
            get { return _angle; }
        }
        public Vector2 Position
        {
            get
            {
                return Vector2.Lerp(Particles[0].Position, Particles[1].Position, 0.5f);
            }
        }
        /// <summary>
        /// Per-step displacement of the front particle as of the last Update, not a per-second
        /// speed.
        /// </summary>
        public Vector2 Velocity
        {
            get { return _velocity; }
        }
        public Vector2 Normal
        {
            get { return _normal; }
        }

        /// <summary>
        /// Only takes effect while both wheels are off the ground. The event fires before the sign
        /// changes, and _fDirY eases toward the new sign in later Updates.
        /// </summary>
        public void FlipY()
        {
            if (!_wheelOnGround[0] && !_wheelOnGround[1])
            {
                InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnChangeDirection, null));
                _dirY = -_dirY;
            }
        }
        /// <summary>
        /// Flips on the ground or in the air. OnBrake is raised as well when the last physics step
        /// found ground contact.
        /// </summary>
        public void FlipX()
        {
            DirX = -_dirX;
            InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnChangeDirection, null));
            if (_onGround)
            {
                InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnBrake, null));
            }
        }
        /// <summary>
        /// Expects ±1. Any negative value makes particle 0 the front wheel; zero or positive makes
        /// particle 1 the front.
        /// </summary>
        public int DirX
        {
            get
            {
                return _dirX;
            }
            set
            {
                _dirX = value;
                if (_dirX < 0)
                {
                    _frontWheelIndex = 0;
                    _backWheelIndex = 1;
                }
                else
                {
                    _frontWheelIndex = 1;
                    _backWheelIndex = 0;
                }
            }
        }
        public int DirY
        {
            get { return _dirY; }
        }
        public void HandleInput(InputState state)
        {

        }
        #endregion
        #region Update
        public override void Update(GameTime gameTime)
        {
            // Dead cars are frozen: no wrap, triggers, physics or events until a Reset clears
            // _dead.
            if (_dead)
            {
                return;
            }
            // Horizontal wrap. When the midpoint passes half the track width, the particles, their
            // old positions, _oldPosition and the ribbon all shift by one full width together, so
            // velocities and the trail stay continuous. With width 2000, a car at x=1001 moves to
            // x=-999.
            int halfWidth = Track.Instance.Width / 2;

            Vector2 pos = Position;

            Vector2 offset;
            if (pos.X > halfWidth)
            {
                offset = Vector2.UnitX * Track.Instance.Width;
                foreach (Body.Particle particle in Particles)
                {
                    particle.Position -= offset;
                    particle.OldPosition -= offset;
                }
                pos -= offset;
                _oldPosition -= offset;
                _ribbon.Move(-offset);
            }
            if (pos.X < -halfWidth)
            {
                offset = Vector2.UnitX * Track.Instance.Width;
                foreach (Body.Particle particle in Particles)
                {
                    particle.Position += offset;
                    particle.OldPosition += offset;
                }
                pos += offset;
                _oldPosition += offset;
                _ribbon.Move(+offset);
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            TimeSpan total = gameTime.TotalGameTime;
            if(_lapStartTime != TimeSpan.Zero)
            {
                _lapTime = total - _lapStartTime;
            }            

            _gravity = new Vector2(0, -GravityForce);

            // A wheel changes layer only on a LayerTrigger whose Layer equals that wheel's current
            // layer and that intersects the wheel's current and previous positions. The exact type
            // match ignores subclasses.
            for (int i = 0; i < Particles.Count; i++)
            {
                Body.Particle particle = Particles[i];
                foreach (TrackObject trackObject in Track.Instance.Objects)
                {
                    if (trackObject.GetType() == typeof(LayerTrigger))
                    {
                        LayerTrigger t = (LayerTrigger)trackObject;
                        if (t.Layer == _collisionLayers[i] && t.Intersects(particle.Position, particle.OldPosition) && t.LayerIndex != _collisionLayers[i])
                        {
                            _collisionLayers[i] = t.LayerIndex;
                        }
                    }
                }
            }
            
            // A kill needs the car box to overlap the trigger and at least one wheel box to touch
            // it. The early return then skips physics and the throttle event for this frame. If
            // several gravity triggers touch, the last one in the list wins.
            foreach (TrackObject trackObject in Track.Instance.Objects)
            {
                if (trackObject.GetType() == typeof(KillTrigger))
                {
                    if ( (this.WorldBoundingBox.Intersects(trackObject.WorldBoundingBox)) &&
                        (trackObject.WorldBoundingBox.Intersects(_wheelBoundingBox[0]) || trackObject.WorldBoundingBox.Intersects(_wheelBoundingBox[1])))
                    {
                        Kill(gameTime);
                        return;
                    }                    
                }
                else if (trackObject.GetType() == typeof(GravityTrigger))
                {
                    if (this.WorldBoundingBox.Intersects(trackObject.WorldBoundingBox))
                    {
                        GravityTrigger t = (GravityTrigger)trackObject;

                        if (trackObject.WorldBoundingBox.Intersects(_wheelBoundingBox[0]) || trackObject.WorldBoundingBox.Intersects(_wheelBoundingBox[1]))
                        {
                            _gravity = t.Gravity;
                        }
                    }
                }
            }
            // Only particle 0 is tested. Crossing the expected checkpoint advances the index
            // modulo the count, so after the last checkpoint 0 is expected again. A
            // higher-numbered checkpoint reports a wrong crossing unless 0 is expected; lower ones
            // are ignored.
            foreach (Checkpoint checkpoint in Track.Instance.Checkpoints)
            {
                if (checkpoint.Intersects(Particles[0].Position, Particles[0].OldPosition))
                {
                    if (checkpoint.Index == _nextCheckpointIndex)
                    {                        
                        InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnCheckpoint, checkpoint));
                        _lastCheckpointIndex = checkpoint.Index;
                        _nextCheckpointIndex = (_nextCheckpointIndex + 1) % Track.Instance.Checkpoints.Count;
                    }
                    else if(checkpoint.Index > _nextCheckpointIndex && _nextCheckpointIndex != 0)
                    {
                        InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnWrongCheckpoint, checkpoint));
                    }
                }
            }
            // n is the unit axle direction from particle 0 to 1, and _normal is its perpendicular.
            // Velocity is sampled at the front wheel.
            Vector2 n = Vector2.Normalize(Particles[1].Position - Particles[0].Position);
            _normal = VectorHelper.CalculateNormal(n);
            _velocity = Particles[_frontWheelIndex].Position - Particles[_frontWheelIndex].OldPosition;
            
            // n is reversed for DirX -1 so drive force points forward. _normal is reversed for
            // DirY -1 so the chassis offset, roll and body probe follow the flipped vertical side.
            if (_dirX == -1)
            {
                n = -n;
            }
            if (_dirY == -1)
            {
                _normal = -_normal;
            }

            // Throttle drive and ground friction depend on contact from the previous physics step;
            // in the air, only boost, roll, air friction and gravity act.
            float force = 0;
            if (_onGround)
            {                
                force = _throttle * MoveForce;
                ApplyForce(-_velocity * GroundFriction);
            }
            
            // Boost drains one unit per Update regardless of dt, so at 60 updates per second a
            // tank of 80 lasts about 1.3 seconds. The event carries _boostTrigger while boosting
            // and the decaying _boostStrength otherwise.
            if(_useBoost && _boost > 0)
            {
                _boostStrength = 1;
                _boost -= 1;
                if (_boost < 0)
                {
                    _boost = 0;
                }
                force += BoostForce;

                InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnUpdateBoost, _boostTrigger));
            }
            else
            {
                _boostStrength -= dt;
                if (_boostStrength < 0)
                {
                    _boostStrength = 0;
                }

                InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnUpdateBoost, _boostStrength));
            }

            if (force > MaxMoveForce)
            {
                force = MaxMoveForce;
            }
            ApplyForce(n * force);
            
            if (_dirY < 0)
            {
                _roll = -_roll;
            }

            // Equal and opposite forces along _normal turn the car without moving its centre. For
            // example, roll 1 pushes particle 0 by +650 and particle 1 by -650 along the normal.
            _body.ApplyForceToVertex(1, -_roll * RollForce * _normal);
            _body.ApplyForceToVertex(0, _roll * RollForce * _normal);

            ApplyForce(-_velocity * AirFriction);
            ApplyForce(_gravity);

            // The sprite angle follows the facing: for DirX -1 the un-reversed axle direction is
            // used, so the chassis is not drawn rotated by half a turn.
            _spriteAngle = (float)Math.Atan2(n.Y, n.X);
            if (_dirX == -1)
            {
                _spriteAngle = (float)Math.Atan2(-n.Y, -n.X);
            }
            _angle = (float)Math.Atan2(_normal.Y, _normal.X);            
            _wheelOnGround[0] = false;
            _wheelOnGround[1] = false;

            // Moves each smoothed direction 10% of the remaining gap toward its target per Update,
            // independent of dt.
            _fDirX = MathHelper.Lerp(_fDirX, _dirX, 0.1f);
            _fDirY = MathHelper.Lerp(_fDirY, _dirY, 0.1f);

            // On the ground, each wheel's spin is its particle velocity along the tangent of its
            // last contact normal, divided by a fixed constant, and _speed is forward velocity
            // over 16. In the air with throttle below 0.9, _speed decays by dt and the wheels keep
            // spinning at their last rate. With throttle 0.9 or more, _speed grows and the wheels
            // spin at half the throttle, signed against DirX.
            Vector2 fd, bd;
            if (_onGround)
            {
                
                fd = VectorHelper.GetPerpendicular(_groundNormal[0]);
                bd = VectorHelper.GetPerpendicular(_groundNormal[1]);
                _wheelSpeed[0] = Vector2.Dot(fd, Particles[0].Velocity) / 25.132742f;
                _wheelSpeed[1] = Vector2.Dot(bd, Particles[1].Velocity) / 25.132742f;
                _speed = Vector2.Dot(n, _velocity) / 16;
            }
            else if(_throttle < 0.9f)
            {
                _speed -= dt;
                if (_speed < 0)
                {
                    _speed = 0;
                }                
            }
            else
            {
                _speed += dt;
                _wheelSpeed[0] = -_throttle * _dirX * 0.5f;
                _wheelSpeed[1] = -_throttle * _dirX * 0.5f;                
            }
            _wheelAngle[0] += _wheelSpeed[0];
            _wheelAngle[1] += _wheelSpeed[1];

            // Stores the midpoint after any wrap, so _oldPosition and the current position share
            // the same frame of reference.
            _oldPosition = pos;

            // Cleared so that only contacts found during this physics step, through
            // OnSatisfyConstraints, can set it again.
            _onGround = false;
            UpdateSprings();
            _body.UpdatePhysics(dt);

            List<CollisionContact> list = new List<CollisionContact>();
            // The body probe uses the position and normal from before integration: a 16-radius
            // test 10 units along the normal on the first wheel's layer. Any contact kills the
            // car, as does falling below half the track height. Kill does not return here, so the
            // bounding boxes and throttle event still update this frame.
            CollisionManager.Instance.Collide(_collisionLayers[0], pos + _normal * 10, _normal, 16, ref list);
            if (list.Count > 0)
            {
                Kill(gameTime);
            }
            else
            {
                if(pos.Y < -Track.Instance.Height / 2f)
                {
                    Kill(gameTime);
                }
            }
            UpdateBBOX();
            
            InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnUpdateThrottle, _speed));
        }
        private void ApplyForce(Vector2 force)
        {
            _body.ApplyForce(force);
        }
        private List<Body.Particle> Particles
        {
            get
            {
                return _body.Particles;
            }
        }
        /// <summary>
        /// Records the kill time and raises OnDied; later Updates return early. Calling it twice
        /// raises the event twice.
        /// </summary>
        public void Kill(GameTime gameTime)
        {
            _dead = true;
            _killTime = gameTime.TotalGameTime;
            InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnDied, null));
        }
        #region Reset
        /// <summary>
        /// Full restart: clears checkpoint progress so the car respawns at the track start, sets
        /// boost to MinBoost, zeroes the inputs and starts fresh ghost data.
        /// </summary>
        public void Reset()
        {            
            _lastCheckpointIndex = -1;
            _nextCheckpointIndex = 0;
            _boost = MinBoost;
            UseBoost = false;
            Throttle = 0;
            Roll = 0;

            _ghostData = new GhostData();

            ResetToLastCheckpoint();
        }
        /// <summary>
        /// Keeps checkpoint progress and the current boost, which is raised to MinBoost if lower.
        /// Spawns at the last checkpoint's spawn point and directions, or at the track start with
        /// both directions +1 when no checkpoint has been reached.
        /// </summary>
        public void ResetToLastCheckpoint()
        {
            Vector2 position = Track.Instance.PlayerStartPoint;
            int dirX = 1, dirY = 1;
            if (_lastCheckpointIndex != -1)
            {
                position = Track.Instance.Checkpoints[_lastCheckpointIndex].SpawnPoint;
                dirX = Track.Instance.Checkpoints[_lastCheckpointIndex].SpawnDirX;
                dirY = Track.Instance.Checkpoints[_lastCheckpointIndex].SpawnDirY;
            }
            Reset(position, dirX, dirY);

            InvokeEvent(new PlayerEventArgs(PlayerEventArgs.EventType.OnReset, null));
        }
        /// <summary>
        /// Rebuilds the body from scratch as two particles 2*_wheelDistance apart horizontally,
        /// joined by one edge. The smoothed directions snap to the new values, so no flip animation
        /// plays, and both wheels return to layer 0.
        /// </summary>
        public void Reset(Vector2 position, int dirX, int dirY)
        {
            _dead = false;
            _body.Particles.Clear();
            _body.Constraints.Clear();
            
            DirX = dirX;
            _dirY = dirY;
            _fDirX = dirX;
            _fDirY = dirY;
            if (_boost < MinBoost)
            {
                _boost = MinBoost;
            }
            _useBoost = false;
            _ribbon.Reset();
           
            _collisionLayers[0] = 0;
            _collisionLayers[1] = 0;
            _wheelSpeed[0] = 0;
            _wheelSpeed[1] = 0;

            _body.AddVertex(position - Vector2.UnitX * _wheelDistance);
            _body.AddVertex(position + Vector2.UnitX * _wheelDistance);
            _body.AddEdge(0, 1);

            UpdateBBOX();
        }
        #endregion
        /// <summary>
        /// For each wheel, queries collisions on that wheel's own layer using its step displacement
        /// and the wheel radius. Every contact pushes the particle out along its normal by the
        /// depth plus a small margin and marks ground contact. With several contacts the pushes
        /// accumulate, and the last contact's normal is stored.
        /// </summary>
        private void OnSatisfyConstraints()
        {
            List<CollisionContact> contactList = new List<CollisionContact>();
            for (int i = 0; i < 2; i++)
            {
                contactList.Clear();

                Body.Particle particle = Particles[i];
                CollisionManager.Instance.Collide(_collisionLayers[i], particle.Position, particle.Position - particle.OldPosition, _wheelRadius, ref contactList);
                if (contactList.Count > 0)
                {
                    foreach (CollisionContact collisionContact in contactList)
                    {
                        particle.Position += (collisionContact.Normal * (collisionContact.Depth + 0.0001f));
                        _onGround = true;
                        _wheelOnGround[i] = true;
                        _groundNormal[i] = collisionContact.Normal;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// The null check lets a car run with no listener; handlers run synchronously inside the
        /// calling Update or setter.
        /// </summary>
        private void InvokeEvent(PlayerEventArgs args)
        {
            if (PlayerEventHandler != null)
            {
                PlayerEventHandler(this, args);
            }
        }

        #region MassSpring        

        void UpdateSprings()
        {            
            for (int i = 0; i < 2; i++)
            {
            }
        }
        #endregion
    }
}
