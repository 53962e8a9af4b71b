/*
 * Turns a centre line of 2D points into track geometry by offsetting each point by TrackThickness
 * along minus the normal of its segment. One method traces the closed outline of that strip as a
 * point list. The other emits two textured triangles per segment, taking each triangle's type from
 * types and its z values from layers. Both need at least two points, and both append to the
 * caller's list without clearing it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Pelleza {
	public class TrackGenerator {
		/// <summary>
		/// Width of the strip, and also the length unit for texture U: travelling one thickness
		/// along the line advances U by TrackTextureStretch.
		/// </summary>
		public static float TrackThickness = 25.0f;
		public static float TrackTextureStretch = 0.5f;

		public static void GenerateSectionPolygon(List<Vector2> verts, ref List<Vector2> polygon) {
			Vector2 v0 = new Vector2();
			Vector2 v1 = new Vector2();
			Vector2 v2 = new Vector2();

			Vector2 n = new Vector2();
			Vector2 segment = new Vector2();

			List<Vector2> spine = new List<Vector2>();
			List<Vector2> ribs = new List<Vector2>();

			segment = verts[1] - verts[0];
			n = Vector2.Normalize(VectorHelper.CalculateNormal(segment));

			// The first point's offset uses the first segment's normal, so the outline starts
			// square to that segment.
			v2 = verts[0] - (n * TrackThickness);

			for (int i = 1; i < verts.Count; ++i) {
				v0 = verts[i - 1];
				v1 = verts[i];

				segment = v1 - v0;
				n = Vector2.Normalize(VectorHelper.CalculateNormal(segment));

				float px, py;

				// px, py keep the offset computed at the previous segment's end. Each rib pair
				// therefore starts where the last one ended, so neighbouring rib edges meet
				// without a gap at bends.
				px = v2.X;
				py = v2.Y;

				v2 = v1 - (n * TrackThickness);

				spine.Add(v0);
				spine.Add(v1);
				ribs.Add(new Vector2(px, py));
				ribs.Add(new Vector2(v2.X, v2.Y));

			}

			// Outline order is: spine forward, the last spine and rib points again, ribs backward,
			// then ribs[0] and spine[0] to close. With n points the spine and rib lists each hold
			// 2(n - 1) entries.
			for (int i = 0; i < spine.Count; ++i) {
				polygon.Add(spine[i]);
			}
			polygon.Add(spine[spine.Count - 1]);
			polygon.Add(ribs[ribs.Count - 1]);
			for (int i = ribs.Count - 1; i >= 0; --i) {
				polygon.Add(ribs[i]);
			}

			polygon.Add(ribs[0]);
			polygon.Add(spine[0]);
		}

		public static void GenerateSectionTriangles(List<Vector2> verts, List<int> types, List<int> layers, ref List<TrackTriangle> triangles) {
			Vector2 n = new Vector2();
			Vector2 segment = new Vector2();

			segment = verts[1] - verts[0];
			n = Vector2.Normalize(VectorHelper.CalculateNormal(segment));

			Vector2 left = verts[0] - (n * TrackThickness);
			Vector2 right;
			float d = 0;
			int currLayer = 0;
			float totalLength = 0.0f;

			//calculate total length
			for (int i = 1; i < verts.Count; ++i) {
				Vector2 v0 = verts[i - 1];
				Vector2 v1 = verts[i];

				Vector2 delta = v1 - v0;
				totalLength += delta.Length();
			}

			for (int i = 1; i < verts.Count; ++i) {
				Vector2 v0 = verts[i - 1];
				Vector2 v1 = verts[i];

				Vector2 delta = v1 - v0;
				n = Vector2.Normalize(VectorHelper.CalculateNormal(delta));

				// right is the offset left at the previous point and left is the new one at v1.
				// The triangles (v0, v1, left) and (left, right, v0) fill the quad between the
				// centre line and the offset edge.
				right = left;
				left = v1 - (n * TrackThickness);

				float lastLength = d;
				d += delta.Length();

				// U is the distance along the line in thicknesses, times the stretch: a 50-unit
				// first segment with thickness 25 and stretch 0.5 spans U 0 to 1. V is 0 on the
				// centre line and 1 on the offset edge.
				Vector2 uv0 = new Vector2((lastLength / TrackThickness) * TrackTextureStretch, 0);
				Vector2 uv1 = new Vector2((d / TrackThickness) * TrackTextureStretch, 0);
				Vector2 uv2 = new Vector2((d / TrackThickness) * TrackTextureStretch, 1);
				Vector2 uv3 = new Vector2((lastLength / TrackThickness) * TrackTextureStretch, 1);

				int layer = layers[currLayer];
				int nextLayer;
				// Points at v0 take this segment's layer and points at v1 the next one's, so z
				// ramps between layers; the last segment clamps to the final layer. types and
				// layers each need an entry per segment.
				if (currLayer + 1 >= layers.Count) {
					nextLayer = layers[layers.Count - 1];
				} else {
					nextLayer = layers[currLayer + 1];
				}

				float depth1 = layer;
				float depth2 = nextLayer;

				float depth3 = nextLayer;
				float depth4 = layer;

				TrackTriangle triangle = new TrackTriangle();
				triangle.Verts = new Vector3[3];
				triangle.TexCoords = new Vector2[3];
				triangle.Verts[0] = new Vector3(v0.X, v0.Y, depth1);
				triangle.Verts[1] = new Vector3(v1.X, v1.Y, depth2);
				triangle.Verts[2] = new Vector3(left.X, left.Y, depth3);
				triangle.TexCoords[0] = uv0;
				triangle.TexCoords[1] = uv1;
				triangle.TexCoords[2] = uv2;
				triangle.Type = types[i - 1];
				triangles.Add(triangle);

				triangle = new TrackTriangle();
				triangle.Verts = new Vector3[3];
				triangle.TexCoords = new Vector2[3];
				triangle.Verts[0] = new Vector3(left.X, left.Y, depth3);
				triangle.Verts[1] = new Vector3(right.X, right.Y, depth4);
				triangle.Verts[2] = new Vector3(v0.X, v0.Y, depth1);
				triangle.TexCoords[0] = uv2;
				triangle.TexCoords[1] = uv3;
				triangle.TexCoords[2] = uv0;
				triangle.Type = types[i - 1];
				triangles.Add(triangle);

				++currLayer;
			}
		}
	}
}
