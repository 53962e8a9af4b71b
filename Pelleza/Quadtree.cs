/*
 * Builds a spatial index over track edges to find candidate colliders. Build turns each section's
 * generated curve into vertices and edges between consecutive points, links each vertex to the
 * edges that touch it, and computes the overall bounding box. It then splits that box recursively
 * into quadrants. An edge goes into every quadrant it touches, so one edge can sit in several
 * leaves and a query can return it more than once. Build must run before any query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Pelleza
{
    public class Quadtree
    {
        public class Vertex
        {
            public Vector2 Position;
            public List<int> Edges = new List<int>();
            public int CollisionId;
            public Vertex(Vector2 pos)
            { Position = pos; CollisionId = int.MinValue; }
        }

        public class Edge
        {
            /// <summary>
            /// P1 and P2 are indexes into the tree's vertex list, not positions.
            /// </summary>
            public int P1, P2;
            public int Type;
            public int Layer;
            public int CollisionId;
            public Edge(int p1, int p2, int type, int layer) { P1 = p1; P2 = p2; Type = type; Layer = layer; CollisionId = int.MinValue; }
        }

        public class Node
        {
            CollisionBox _bbox;
            List<Edge> _edges;
            Node[] _children = new Node[4];
            static int numAddedEdges = 0;

            public Node(CollisionBox bbox, List<Edge> edges, int maxLevels, int level, ref List<Vertex> verts)
            {
                _bbox = bbox;
                // A node becomes a leaf when it holds one edge or the depth limit is reached, so a
                // leaf at maxLevels may keep many edges. With no edges at all the root splits,
                // gets no children and answers every query with nothing.
                if (edges.Count == 1 || level == maxLevels)
                {
                    _edges = new List<Edge>(edges);
                    return;
                }

                for (int i = 0; i < 4; i++)
                {
                    CollisionBox quadrant = GetQuadrant(i);
                    List<Edge> quadrantEdges = new List<Edge>();
                    foreach (Edge e in edges)
                    {
                        // Is the edge within this quadrant?
                        if (IntersectEdge(quadrant, verts[e.P1].Position, verts[e.P2].Position))
                        {
                            quadrantEdges.Add(e);
                            numAddedEdges++;
                        }
                    }

                    // Empty quadrants get no child, so their slot stays null and queries skip it.
                    if (quadrantEdges.Count > 0)
                    {
                        _children[i] = new Node(quadrant, quadrantEdges, maxLevels, level + 1, ref verts);
                    }
                }

            }

            public bool IsLeaf
            { get { return (_edges != null); } }

            public void GetPotentialColliders(CollisionBox bbox, ref List<Edge> edges)
            {
                if (!bbox.Intersects(_bbox))
                    return;

                if (this.IsLeaf)
                {
                    edges.AddRange(_edges);
                    return;
                }

                for (int i = 0; i < 4; i++)
                {
                    if (_children[i] != null)
                    {
                        _children[i].GetPotentialColliders(bbox, ref edges);
                    }
                }
            }

            /// <summary>
            /// Quadrant 0 is the min corner, 1 is shifted along X, 2 along Y and 3 along both, each
            /// half the size; for (0,0)-(100,60), quadrant 1 is (50,0)-(100,30) and quadrant 3 is
            /// (50,30)-(100,60).
            /// </summary>
            private CollisionBox GetQuadrant(int i)
            {
                CollisionBox quadrant = new CollisionBox();

                if (i == 0)
                {
                    quadrant.Min = _bbox.Min;
                }
                else if (i == 1)
                {
                    quadrant.Min = _bbox.Min + Vector2.UnitX * (_bbox.Width/2.0f);
                }
                else if (i == 2)
                {
                    quadrant.Min = _bbox.Min + Vector2.UnitY * (_bbox.Height/2.0f);
                }
                else if (i == 3)
                {
                    quadrant.Min = _bbox.Min + (_bbox.Max - _bbox.Min) * 0.5f;
                }
                quadrant.Max = quadrant.Min + (_bbox.Max - _bbox.Min) * 0.5f;

                return quadrant;
            }

            /// <summary>
            /// An edge counts as touching the box if either endpoint lies inside it or the edge
            /// crosses either of the box's diagonals.
            /// </summary>
            private bool IntersectEdge(CollisionBox bbox, Vector2 p1, Vector2 p2)
            {
                if (bbox.PointInSide(p1))
                    return true;
                if (bbox.PointInSide(p2))
                    return true;
                if (CollisionHelper.LineLineIntersect(bbox.Min, bbox.Max, p1, p2))
                    return true;
                if (CollisionHelper.LineLineIntersect(bbox.Min + Vector2.UnitY * bbox.Height, bbox.Min + Vector2.UnitX * bbox.Width, p1, p2))
                    return true;
                return false;
            }
        }

        private Node _root;
        private List<Edge> _edges = new List<Edge>();
        private List<Vertex> _vertices = new List<Vertex>();

        public List<Vertex> Vertices
        { get { return _vertices; } }

        public List<Edge> Edges
        { get { return _edges; } }

        public Quadtree()
        {
        }

        public void Build(List<TrackSection> sections, int maxLevels)
        {
            CollisionBox bbox = new CollisionBox();
            // The box starts inverted so that the first point sets both Min and Max.
            bbox.Min = new Vector2(float.MaxValue);
            bbox.Max = new Vector2(float.MinValue);
            _vertices.Clear();
            _edges.Clear();

            // Get a list of all edges
            int startIndex = 0;
            foreach( TrackSection section in sections)
            {
                List<Vector2> points = new List<Vector2>();
                List<int> types = new List<int>();
                List<int> layers = new List<int>();
                section.GenerateCurve(ref points, ref types, ref layers, 3);
                
                bbox.Min = Vector2.Min(points[0], bbox.Min);
                bbox.Max = Vector2.Max(points[0], bbox.Max);
                _vertices.Add(new Vertex(points[0]));
                for (int i = 1; i < points.Count; i++)
                {
                    _vertices.Add(new Vertex( points[i]));
                    // Each edge joins consecutive points and takes its type and layer from its
                    // start point; four points at startIndex 10 give edges (10,11), (11,12) and
                    // (12,13). Separate sections are not joined to each other.
                    Edge edge = new Edge(startIndex + i - 1, startIndex + i, types[i - 1], layers[i - 1]);
                    _edges.Add(edge);
                    
                    bbox.Min = Vector2.Min(points[i], bbox.Min);
                    bbox.Max = Vector2.Max(points[i], bbox.Max);
                }
                startIndex += points.Count;
            }

            for (int i = 0; i < _edges.Count; i++)
            {
                // Each vertex records the edges that use it: two for interior points, one for
                // curve ends.
                _vertices[_edges[i].P1].Edges.Add(i);
                _vertices[_edges[i].P2].Edges.Add(i);
            }

            _root = new Node(bbox, _edges, maxLevels, 0, ref _vertices);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, and may add the same edge more than
        /// once.
        /// </summary>
        public void GetPotentialColliders(CollisionBox bbox, ref List<Edge> edges)
        {
            _root.GetPotentialColliders(bbox, ref edges);
        }


    }
}
