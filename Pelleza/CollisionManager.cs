/*
 * Resolves circle-versus-edge collisions between registered objects and the edges of a track.
 * Setting Track first copies sections lying near either side bound one track width across, then
 * rebuilds the Quadtree over all sections. Each update, UpdateCollisions runs Collide for every
 * enabled object. Collide gets candidate edges near the circle from the quadtree, and
 * CollideWithEdge tests each one on the object's layer. When several contacts are found they are
 * merged into a single averaged contact, which is passed to the object's OnCollision.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza {
    public class CollisionManager {
        #region Members

        public class Section {
            public List<Vector2> Edges;
            public List<int> Types;
            public List<int> Layers;
            public CollisionBox BoundingBox;
        }

        private List<Section> _sections = new List<Section>();
        private List<CollisionObject> _objects = new List<CollisionObject>();
        private static CollisionManager _instance;
        private Track _track;
        private Quadtree _quadTree = new Quadtree();
        private List<Quadtree.Edge> _potentialColliders = new List<Quadtree.Edge>();
        /// <summary>
        /// Incremented once per Collide call and stamped onto each edge as it is visited, so an
        /// edge listed more than once among the candidates is tested only once per query.
        /// </summary>
        private int _collisionId = 0;

        #endregion

        #region Singleton

        /// <summary>
        /// Lazily created on first access without locking; the constructor is public, so other
        /// instances can exist beside this one.
        /// </summary>
        public static CollisionManager Instance {
            get {
                if (_instance == null) {
                    _instance = new CollisionManager();
                }
                return _instance;
            }
        }

        #endregion

        #region Constructor

        public CollisionManager() {
            
        }
        #endregion

        #region Public methods

        public Track Track {
            set {
                _track = value;
                // Duplication runs before the tree is built so the shifted copies are indexed too.
                DuplicateForWrapping();
                _quadTree = new Quadtree();
                _quadTree.Build(_track.Sections, 8);
            }
        }

        /// <summary>
        /// Duplicates track sections which overlap the left or right bound of the track so that 
        /// the cars can appear to crash into themselves when crashing into the outer edge 
        /// of the track on either side
        /// </summary>
        private void DuplicateForWrapping() {
            // Sections whose box starts within 300 of either side are copied one track width
            // across. With Width 2000, halfWidth is 1000, so a section with Min.X 800 is also placed at
            // Min.X -1200.
            float threshold = 300.0f;
            float halfWidth = _track.Width / 2.0f;

            List<TrackSection> newSections = new List<TrackSection>();

            foreach (TrackSection ts in _track.Sections) {
                CollisionBox box = new CollisionBox();
                box.CreateFromPoints(ts.Verts);
                // Both tests use Min.X: a section near the right bound is shifted left by Width,
                // and one near the left bound is shifted right.
                if (box.Min.X > halfWidth - threshold) {
                    TrackSection newSection = ts.Clone() as TrackSection;
                    for (int i = 0; i < newSection.Verts.Count; i++) {
                        newSection.Verts[i] -= new Vector2(_track.Width, 0.0f);
                    }
                    newSections.Add(newSection);
                }
                if (box.Min.X < -halfWidth + threshold) {
                    TrackSection newSection = ts.Clone() as TrackSection;
                    for (int i = 0; i < newSection.Verts.Count; i++) {
                        newSection.Verts[i] += new Vector2(_track.Width, 0.0f);
                    }
                    newSections.Add(newSection);
                }
            }
            // Copies are gathered first and appended afterwards, because adding to _track.Sections
            // while enumerating it would throw InvalidOperationException.
            foreach (TrackSection ts in newSections) {
                _track.Sections.Add(ts);
            }
        }

        public void AddObject(CollisionObject obj) {
            _objects.Add(obj);
        }

        public void Collide(int layer, Vector2 position, Vector2 velocity, float radius, ref List<CollisionContact> contacts) {
            _collisionId++;

            // The query box is padded 0.1 beyond the radius so edges exactly at the circle's rim
            // still come back as candidates.
            CollisionBox box = new CollisionBox(position, radius + 0.1f);
            _potentialColliders.Clear();
            _quadTree.GetPotentialColliders(box, ref _potentialColliders);
            foreach (Quadtree.Edge edge in _potentialColliders) {
                if (edge.CollisionId != _collisionId) {
                    edge.CollisionId = _collisionId;
                    if (edge.Layer == layer) {
                        CollideWithEdge(position, velocity, radius, edge, ref contacts, _collisionId);
                    }
                }
            }
            // Merging example: contacts with depths 2 and 4 and normals (0,1) and (1,0) become one
            // contact with depth 3 and normal (0.707,0.707). The sort does not change this sum or
            // average.
            if (contacts.Count > 1) {
                contacts.Sort(new Comparison<CollisionContact>(CollisionContact.Compare));
                CollisionContact finalContact = new CollisionContact();
                finalContact.Normal = Vector2.Zero;
                finalContact.Depth = 0.0f;
                foreach (CollisionContact cc in contacts) {
                    finalContact.Depth += cc.Depth;
                    finalContact.Normal += cc.Normal;
                }
                finalContact.Depth /= contacts.Count;
                finalContact.Normal.Normalize();
                contacts.Clear();
                contacts.Add(finalContact);
            }
        }

        /// <summary>
        /// Returns the distance along the ray to the first crossing of the circle, or -1 when the
        /// ray's line misses it. dot is used as a projected length, so rV is treated as unit
        /// length. For example, sO (0,10), radius 2, rO at the origin and rV (0,1) give 100-100 for
        /// the squared miss distance, a discriminant of 4, and a result of 10-2=8.
        /// </summary>
        public float LineSphereIntersect(Vector2 sO, float radius, Vector2 rO, Vector2 rV) {
            Vector2 v = sO - rO;
            float distRayOriginSphereOrigin = v.Length();
            float dot = Vector2.Dot(v, rV);

            float discriminant = (radius * radius) - (distRayOriginSphereOrigin * distRayOriginSphereOrigin - dot * dot);
            if (discriminant < 0.0f) {
                return -1.0f;
            }

            return dot - (float)Math.Sqrt(discriminant);
        }

        public void UpdateCollisions() {
            foreach (CollisionObject obj in _objects) {
                if (obj.Enabled) {
                    List<CollisionContact> thisObjectContacts = new List<CollisionContact>();
                    Collide(obj.Layer, obj.Position, obj.Velocity, obj.Radius, ref thisObjectContacts);
                    // Collide leaves this fresh list with zero or one contact, so OnCollision
                    // fires at most once per object per update.
                    if (thisObjectContacts.Count > 0) {
                        foreach (CollisionContact cc in thisObjectContacts) {
                            obj.OnCollision(this, new CollisionEventArgs(cc));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Uses a plain circle-overlap test and raises OnCollision on obj for every other enabled
        /// object it overlaps, passing that object's Object. obj's own Enabled flag is not checked
        /// here.
        /// </summary>
        private void CollideWithOtherObjects(CollisionObject obj) {
            foreach (CollisionObject co in _objects) {
                if (co != obj && co.Enabled) {
                    Vector2 distVect = obj.Position - co.Position;
                    if (distVect.Length() < obj.Radius + co.Radius) {
                        obj.OnCollision(this, new CollisionEventArgs(co.Object));
                    }
                }
            }
        }

        private bool CollideWithEdge(Vector2 pos, Vector2 vel, float rad, Quadtree.Edge edge, ref List<CollisionContact> contactList, int collisionId) {
            Quadtree.Vertex[] verts = new Quadtree.Vertex[2];
            verts[0] = _quadTree.Vertices[edge.P1];
            verts[1] = _quadTree.Vertices[edge.P2];

            Vector2 p1 = verts[0].Position;
            Vector2 p2 = verts[1].Position;
            Vector2 lineVect = p2 - p1;
            Vector2 normal = Vector2.Normalize(VectorHelper.CalculateNormal(lineVect));

            // Edges the object is moving away from (velocity along the normal) are skipped. A
            // velocity of zero or one parallel to the edge is still tested.
            if (Vector2.Dot(vel, normal) > 0) {
                return false;
            }

            float planeD = -Vector2.Dot(normal, p1);
            // Signed distance from the centre to the edge's infinite line, measured along the
            // normal. Example: normal (0,1), p1 (0,10) and pos (0,13) give planeD -10 and depth 3.
            float depth = Vector2.Dot(pos, normal) + planeD;

            if (depth > rad) {
                return false;
            }
            // These two points form a segment through the centre along the normal, spanning the
            // full diameter. It crosses the edge segment only if the circle's closest point lies
            // between p1 and p2.
            Vector2 intPoint = pos + normal * rad;
            Vector2 intPoint2 = pos - normal * rad;

            Vector2 intersectPoint = new Vector2();
            int result = LineLineIntersect(p1, p2, intPoint, intPoint2, ref intersectPoint);
            if (result == 2) {
                CollisionContact cc = new CollisionContact();
                // Contact depth equals rad minus the signed distance. In the example above, with
                // rad 5, intPoint2 is (0,8), so the depth is -(8-10)=2.
                cc.Depth = - (Vector2.Dot(normal, intPoint2) + planeD);
                cc.ContactPoint = intersectPoint;
                cc.Normal = normal;
                contactList.Add(cc);
                return true;
            } else {
                //Otherwise, find the closest vertex and perform a sphere test against it
                int closestPointIndex = FindClosestPoint(pos, p1, p2);
                Vector2 intPointCircle = verts[closestPointIndex].Position;
                Vector2 distVect = pos - intPointCircle;
                float depth2 = rad - distVect.Length();
                // Only endpoints strictly inside the circle count. An endpoint exactly at the
                // centre would give depth2 equal to rad and is rejected, which also avoids
                // normalizing a zero vector.
                if (depth2 > 0.0f && depth2 < rad) {
                    CollisionContact cc2 = new CollisionContact();
                    cc2.Normal = Vector2.Normalize(distVect);
                    cc2.Depth = depth2;
                    cc2.ContactPoint = intPointCircle;
                    contactList.Add(cc2);
                    return true;
                }
            }
            return false;
        }

        private int FindClosestPoint(Vector2 p, Vector2 a, Vector2 b) {
            Vector2 distA = p - a;
            Vector2 distB = p - b;

            if (distA.LengthSquared() < distB.LengthSquared()) {
                return 0;
            } else {
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 when the lines are nearly parallel, leaving intersectionPoint unchanged. It
        /// returns 2 when both segments cross, and 1 when only their infinite lines cross; for 1
        /// and 2, intersectionPoint is set on the line through a0 and a1.
        /// </summary>
        private int LineLineIntersect(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1, ref Vector2 intersectionPoint) {
            float ax = a0.X;
            float ay = a0.Y;
            float bx = a1.X;
            float by = a1.Y;
            float cx = b0.X;
            float cy = b0.Y;
            float dx = b1.X;
            float dy = b1.Y;

            float numerator = (dx - cx) * (ay - cy) - (dy - cy) * (ax - cx);
            float denominator = (dy - cy) * (bx - ax) - (dx - cx) * (by - ay);

            if (Math.Abs(denominator) < 0.0001f) { //Lines are parallel 
                return 0; 
            } 
            float numerator2 = (bx - ax) * (ay - cy) - (by - ay) * (ax - cx); 

            // The two line equations 
            float lineEq1 = numerator / denominator; 
            float lineEq2 = numerator2 / denominator;             

            // The upper bounds are exclusive, so a crossing exactly at a1 or b1 returns 1, not 2.
            if (lineEq1 >= 0 && lineEq1 < 1 && lineEq2 >= 0 && lineEq2 < 1) { 
                intersectionPoint = a0 + ((a1 - a0) * lineEq1); 
                return 2; //Exact intersection point!! 
            } else { //No exact intersection , but intersection of the lines. 
                intersectionPoint = a0 + ((a1 - a0) * lineEq1); 
                return 1; 
            }
        }
        #endregion
    }
}
