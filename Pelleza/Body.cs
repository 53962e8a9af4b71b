/*
 * Body simulates a particle body with Verlet integration: AddVertex creates particles, and AddEdge
 * links two of them with a stiff constraint that keeps their current distance. Before calling
 * UpdatePhysics, callers put forces on one particle with ApplyForceToVertex or on every particle
 * with ApplyForce. UpdatePhysics then moves each particle by one Verlet step and runs six
 * relaxation passes over the stiff constraints. Subscribers to satisfyConstraintsEvent run at the
 * start of each pass, so they can push particles too. Forces are cleared by each step, so they
 * must be applied again before every update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class Body
    {
        public class Particle {
            public Vector2 Position;
            public Vector2 OldPosition;
            public Vector2 Forces;

            public Particle(Vector2 pos)
            {
                Position = pos;
                OldPosition = Position;
                Forces = Vector2.Zero;
            }

            public Particle()
            {
                Position = new Vector2();
                OldPosition = new Vector2();
                Forces = new Vector2();
            }

            public void Copy(Particle p)
            {
                Position = p.Position;
                OldPosition = p.OldPosition;
                Forces = p.Forces;
            }
            
            /// <summary>
            /// Velocity is implicit, as Position minus OldPosition, and Forces act as an
            /// acceleration at unit mass. Example: Position (10,0), OldPosition (9,0), Forces
            /// (0,2), dt 0.5 gives (10,0)+(1,0)+(0,0.5) = (11,0.5). Forces are then zeroed, so a
            /// force lasts for only one step.
            /// </summary>
            public void Verlet(float dt)
            {
                Vector2 temp = Position;
                Position += Position - OldPosition + Forces * dt * dt;
                OldPosition = temp;
                Forces = Vector2.Zero;
            }

            /// <summary>
            /// Making OldPosition equal to Position drops the implicit velocity, so the particle
            /// restarts at rest.
            /// </summary>
            public void Reset(Vector2 position) {
                Position = position;
                OldPosition = Position;
                Forces = Vector2.Zero;
            }

            /// <summary>
            /// This is the displacement over the last step, not a per-second rate.
            /// </summary>
            public Vector2 Velocity {
                get { return Position - OldPosition; }
            }
        }


        public class Constraint
        {
            /// <summary>
            /// V1 and V2 are indices into the body's particle list, not particle references.
            /// </summary>
            public int V1;
            public int V2;
            public float RestLength;
            public bool IsStiff;
            public float SpringK;
            public float SpringB;
            public Constraint(int i0, int i1, float len)
            {
                V1 = i0;
                V2 = i1;
                RestLength = len;
                IsStiff = true;
            }

            /// <summary>
            /// This builds a spring constraint with IsStiff false; SatisfyConstraints in this class
            /// relaxes only stiff constraints.
            /// </summary>
            public Constraint(int i0, int i1, float len, float k, float b)
            {
                V1 = i0;
                V2 = i1;
                RestLength = len;
                IsStiff = false;
                SpringK = k;
                SpringB = b;
            }
        }

        private List<Particle> _particles = new List<Particle>();
        private List<Constraint> _constraints = new List<Constraint>();

        Vector2 _netForce = Vector2.Zero;
        List<Vector2> _velocities = new List<Vector2>();

        public delegate void SatisfyConstraintsDelegate();
        private SatisfyConstraintsDelegate _satisfyConstraints;
        /// <summary>
        /// The lock serialises adding and removing handlers on the shared delegate field.
        /// </summary>
        public event SatisfyConstraintsDelegate satisfyConstraintsEvent
        {
            add
            {
                lock (this)
                {
                    _satisfyConstraints += value;
                }
            }
            remove
            {
                lock (this)
                {
                    _satisfyConstraints -= value;
                }
            }
        }

        public Body()
        {
        }

        public void AddVertex(Vector2 vertex)
        {
            _particles.Add(new Particle(vertex));
        }

        public int VertexCount
        {
            get
            {
                return _particles.Count;
            }
        }

        public List<Particle> Particles 
        {
            get { return _particles; }
        }

        public List<Constraint> Constraints
        {
            get
            {
                return _constraints;
            }
        }

        /// <summary>
        /// The rest length is the particles' distance at the time of the call, so adding an edge
        /// leaves the body at rest.
        /// </summary>
        public void AddEdge(int i0, int i1)
        {
            Vector2 v0 = _particles[i0].Position;
            Vector2 v1 = _particles[i1].Position;
            Vector2 temp = v1 - v0;
            _constraints.Add(new Constraint(i0, i1, temp.Length()));
        }

        public void ApplyForceToVertex(int i, Vector2 force)
        {
            _particles[i].Forces += force;
        }

        public void ApplyForce(Vector2 force)
        {
            _netForce += force;
        }

        /// <summary>
        /// timeSoFar starts at zero and grows by the same dt that finalTime holds, so the loop runs
        /// exactly one integration step per call.
        /// </summary>
        public void UpdatePhysics(float dt)
        {
            float timeSoFar = 0;
            float finalTime = dt;

            // The accumulated body-wide force is added to each particle and then cleared, so it is
            // consumed by this one update.
            for (int i = 0; i < _particles.Count; i++)
            {
                _particles[i].Forces += _netForce;
            }
            _netForce = Vector2.Zero;

            
            do
            {
                Verlet(dt);
                SatisfyConstraints();
                timeSoFar += dt;
            } while (timeSoFar < finalTime);
        }

        protected virtual void OnSatisfyConstraints()
        {
            if (_satisfyConstraints != null)
                _satisfyConstraints();
        }

        private void SatisfyConstraints()
        {
            // Constraints that share a particle disturb each other, so six repeated passes move
            // the lengths closer to their rest values. Event handlers run before each pass.
            for (int k = 0; k < 6; k++)
            {
                OnSatisfyConstraints();
                for (int i = 0; i < _constraints.Count; i++)
                {
                    if (_constraints[i].IsStiff)
                    {
                        Vector2 v0 = _particles[_constraints[i].V1].Position;
                        Vector2 v1 = _particles[_constraints[i].V2].Position;
                        Vector2 deltaP = v1 - v0;
                        float dist = deltaP.Length();
                        // diff is the relative error. Example: rest 10, ends at (0,0) and (12,0)
                        // give diff 2/12, so each end moves by (12,0)*0.5*(1/6) = (1,0). That
                        // lands them at (1,0) and (11,0), which is exactly 10 apart.
                        float diff = (dist - _constraints[i].RestLength);
                        diff /= dist;

                        _particles[_constraints[i].V1].Position += deltaP * 0.5f * diff;
                        _particles[_constraints[i].V2].Position -= deltaP * 0.5f * diff;
                    }
                }
            }
        }

        private void Verlet(float dt)
        {
            foreach (Particle p in _particles)
            {
                p.Verlet(dt);
            }
        }
    }
}
