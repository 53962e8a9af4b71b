/*
 * A track piece edited as control points, with a type and a layer per segment. Update fits a
 * Hermite curve through the points at 4 subdivisions and repeats each segment's type and layer
 * along the curve. It then rebuilds the bounding box and fills the triangle list that Draw hands
 * to the renderer. Move and Clone call Update again so the geometry follows the points.
 * Registering adds the section to the render manager, and unregistering removes it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza {
	public class TrackSection : TrackObject, IRenderable {
		private List<Vector2> _verts;
		private List<int> _types;
		private List<int> _layers;
		private List<TrackTriangle> _triangles = new List<TrackTriangle>();

		public TrackSection(TrackData.Section data) {
			// The lists are copied, so later changes to data do not affect this section.
			_verts = new List<Vector2>(data.Verts);
			_types = new List<int>(data.Types);
			_layers = new List<int>(data.Layers);

            Update();
		}

		public TrackSection(List<Vector2> verts) {
			_verts = new List<Vector2>(verts);
			_types = new List<int>();
			_layers = new List<int>();

			// Adds one zero type and one zero layer per segment: n points give n - 1 entries.
			for (int i = 1; i < verts.Count; ++i) {
				_types.Add(0);
				_layers.Add(0);
			}

			Update();
		}

		public List<Vector2> Verts {
			get { return _verts; }
		}

		public List<int> Types {
			get { return _types; }
		}

		public List<int> Layers {
			get { return _layers; }
		}

        public void Update() {
            UpdateBBOX();
            _triangles.Clear();

            List<Vector2> curvePoints = new List<Vector2>();
            List<int> curveTypes = new List<int>();
            List<int> curveLayers = new List<int>();

            GenerateCurve(ref curvePoints, ref curveTypes, ref curveLayers, 4);
            TrackGenerator.GenerateSectionTriangles(curvePoints, curveTypes, curveLayers, ref _triangles);
        }

		public override void Move(Vector2 delta) {
			base.Move(delta);

			for (int i = 0; i < _verts.Count; ++i) {
				_verts[i] = _verts[i] + delta;
			}

            Update();
		}

		public override bool Pick(Vector2 position) {
			List<TrackTriangle> triangles = new List<TrackTriangle>();
			
			// The hit test uses triangles built straight from the control points, so the pickable
			// area follows the straight polyline rather than the drawn curve.
			TrackGenerator.GenerateSectionTriangles(_verts, _types, _layers, ref triangles);
			foreach (TrackTriangle t in triangles) {
				if (CollisionHelper.PointInTriangle(position, t.Verts[0], t.Verts[1], t.Verts[2])) {
					return (true);
				}
			}

			return (false);
		}

		public override TrackObject Clone() {
			TrackSection section = new TrackSection(_verts);
			// The new section's zero-filled lists are replaced by copies of this one's, and Update
			// runs again so its triangles use them.
			section._layers = new List<int>(_layers);
			section._types = new List<int>(_types);
			section.Update();
			return (section);
		}

		public void GenerateCurve(ref List<Vector2> points, ref List<int> types, ref List<int> layers, int subdivisions) {
			HermiteCurve.GenerateCurve(Verts, subdivisions, ref points);

			//clone types and layers according to new vertex count
			for (int i = 0; i < Types.Count; ++i) {
				for (int j = 0; j < subdivisions; ++j) {
					types.Add(Types[i]);
					layers.Add(Layers[i]);
				}
			}
		}

		public override void OnRegister() {
			base.OnRegister();
			RenderManager.Instance.AddObject(this);
		}

		public override void OnUnregister() {
			base.OnUnregister();
			RenderManager.Instance.RemoveObject(this);
		}

		public float Depth {
			get { return (0); }
		}

		public CollisionBox WorldClippingBox {
			get { return (_bbox); }
		}

		public void Draw(IRenderer renderer) {
			renderer.DrawTrack(_triangles);
		}

		private void UpdateBBOX() {
			_bbox = new CollisionBox();
			_bbox.CreateFromPoints(Verts);
			// The box is first fitted to the control points alone and then widened by Inflate(50,
			// 50).
			_bbox.Inflate(50.0f, 50.0f);
		}
	}
}
