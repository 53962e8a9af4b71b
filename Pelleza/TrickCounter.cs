using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    /// <summary>
    /// Follows every vehicle added and tells the listener of each trick: a full roll in the air, a
    /// while on the rear or the front wheel alone, and turning round or upside down in the air.
    /// Tricks chained before the vehicle settles on both wheels raise the multiplier.
    /// </summary>
    public class TrickCounter
    {
        public interface ITrickListener
        {
            void OnTrick(Vehicle vehicle, TrickType type, int score, int multiplier, TimeSpan time);
        }

        public enum TrickType
        {
            FRONT_FLIP,
            BACK_FLIP,
            REAR_WHEEL_DRIVE,
            FRONT_WHEEL_DRIVE,
            FLIP_X,
            FLIP_Y
        }

        /// <summary>
        /// Indexed by TrickType.
        /// </summary>
        static readonly int[] Scores = { 100, 100, 50, 50, 25, 50 };

        /// <summary>
        /// How long a ride on one wheel lasts before it counts.
        /// </summary>
        static readonly TimeSpan OneWheelTime = TimeSpan.FromSeconds(1);

        class VehicleTricks
        {
            public Vehicle Vehicle;
            public float LastAngle;
            public int LastDirX;
            public int LastDirY;
            /// <summary>
            /// Turned in the air since take-off or since the last roll counted.
            /// </summary>
            public float Rotation;
            public TrickType? OneWheel;
            public TimeSpan OneWheelStart;
            public bool OneWheelCounted;
            public int Multiplier;

            /// <summary>
            /// Ends the chain and takes the vehicle's state as the new starting point.
            /// </summary>
            public void Reset()
            {
                LastAngle = Vehicle.Angle;
                LastDirX = Vehicle.DirX;
                LastDirY = Vehicle.DirY;
                Rotation = 0;
                OneWheel = null;
                OneWheelCounted = false;
                Multiplier = 1;
            }
        }

        static TrickCounter _instance = null;

        List<VehicleTricks> _vehicles = new List<VehicleTricks>();
        ITrickListener _listener;

        public static TrickCounter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TrickCounter();
                }
                return _instance;
            }
        }

        TrickCounter()
        {
        }

        public ITrickListener TrickListener
        {
            set { _listener = value; }
        }

        /// <summary>
        /// Forgets every vehicle.
        /// </summary>
        public void Reset()
        {
            _vehicles.Clear();
        }

        public void AddPlayer(Vehicle vehicle)
        {
            if (Find(vehicle) == null)
            {
                VehicleTricks tricks = new VehicleTricks();
                tricks.Vehicle = vehicle;
                tricks.Reset();
                _vehicles.Add(tricks);
            }
        }

        public void RemovePlayer(Vehicle vehicle)
        {
            VehicleTricks tricks = Find(vehicle);
            if (tricks != null)
            {
                _vehicles.Remove(tricks);
            }
        }

        public void ResetPlayerTricks(Vehicle vehicle)
        {
            VehicleTricks tricks = Find(vehicle);
            if (tricks != null)
            {
                tricks.Reset();
            }
        }

        public void Update(GameTime gameTime)
        {
            foreach (VehicleTricks tricks in _vehicles)
            {
                Update(tricks, gameTime.TotalGameTime);
            }
        }

        VehicleTricks Find(Vehicle vehicle)
        {
            foreach (VehicleTricks tricks in _vehicles)
            {
                if (tricks.Vehicle == vehicle)
                {
                    return tricks;
                }
            }
            return null;
        }

        void Update(VehicleTricks tricks, TimeSpan time)
        {
            Vehicle vehicle = tricks.Vehicle;

            // A wipeout ends the chain.
            if (!vehicle.IsAlive)
            {
                tricks.Reset();
                return;
            }

            bool inAir = !vehicle.FrontWheelOnGround && !vehicle.RearWheelOnGround;

            float turn = vehicle.Angle - tricks.LastAngle;
            if (turn > MathHelper.Pi)
            {
                turn -= MathHelper.TwoPi;
            }
            else if (turn < -MathHelper.Pi)
            {
                turn += MathHelper.TwoPi;
            }
            tricks.LastAngle = vehicle.Angle;

            if (vehicle.DirY != tricks.LastDirY)
            {
                // Turning upside down turns the angle half round at once, which is no roll.
                turn = 0;
                tricks.LastDirY = vehicle.DirY;
                if (inAir)
                {
                    OnTrick(tricks, TrickType.FLIP_Y, time);
                }
            }

            if (vehicle.DirX != tricks.LastDirX)
            {
                tricks.LastDirX = vehicle.DirX;
                if (inAir)
                {
                    OnTrick(tricks, TrickType.FLIP_X, time);
                }
            }

            if (inAir)
            {
                tricks.OneWheel = null;
                tricks.Rotation += turn;
                if (Math.Abs(tricks.Rotation) >= MathHelper.TwoPi)
                {
                    // Turning counter-clockwise lifts the nose of a car that faces right.
                    bool backRoll = (tricks.Rotation > 0) == (vehicle.DirX > 0);
                    tricks.Rotation -= Math.Sign(tricks.Rotation) * MathHelper.TwoPi;
                    OnTrick(tricks, backRoll ? TrickType.BACK_FLIP : TrickType.FRONT_FLIP, time);
                }
            }
            else if (vehicle.FrontWheelOnGround && vehicle.RearWheelOnGround)
            {
                // Settled on both wheels: the chain ends.
                tricks.Rotation = 0;
                tricks.OneWheel = null;
                tricks.Multiplier = 1;
            }
            else
            {
                tricks.Rotation = 0;
                TrickType oneWheel = vehicle.RearWheelOnGround ? TrickType.REAR_WHEEL_DRIVE : TrickType.FRONT_WHEEL_DRIVE;
                if (tricks.OneWheel != oneWheel)
                {
                    tricks.OneWheel = oneWheel;
                    tricks.OneWheelStart = time;
                    tricks.OneWheelCounted = false;
                }
                else if (!tricks.OneWheelCounted && time - tricks.OneWheelStart >= OneWheelTime)
                {
                    tricks.OneWheelCounted = true;
                    OnTrick(tricks, oneWheel, time);
                }
            }
        }

        void OnTrick(VehicleTricks tricks, TrickType type, TimeSpan time)
        {
            if (_listener != null)
            {
                _listener.OnTrick(tricks.Vehicle, type, Scores[(int)type], tricks.Multiplier, time);
            }
            tricks.Multiplier++;
        }
    }
}
