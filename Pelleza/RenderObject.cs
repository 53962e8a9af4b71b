/*
 * Base for drawable objects that pair a model with a collision box. Update moves the box so its
 * centre follows the X and Y of the translation held in the protected world matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza {
	public class RenderObject {
		private Model _model;
		protected Matrix _worldMatrix;
		protected CollisionBox _bbox;
		protected bool _visible;
		protected Matrix[] _transforms;

		public RenderObject(CollisionBox collisionBox, Model model) {
			_bbox = collisionBox;
			_model = model;
			_visible = true;

			// Absolute bone transforms are copied once here, so later changes to the model's bones
			// do not show up in Transforms.
			_transforms = new Matrix[_model.Bones.Count];
			_model.CopyAbsoluteBoneTransformsTo(_transforms);
		}

		public Model Model {
			get { return (_model); }
		}

		public Matrix WorldMatrix {
			get { return (_worldMatrix); }
		}

		public Matrix[] Transforms {
			get { return (_transforms); }
		}

		public virtual Matrix GetBoneMatrix(int boneIndex) {
			return (Matrix.Identity);
		}

		public CollisionBox BoundingBox {
			get { return (_bbox); }
		}

		public bool Visible {
			get { return (_visible); }
		}

		public virtual void Update() {
			Vector2 newPos = new Vector2(_worldMatrix.Translation.X, _worldMatrix.Translation.Y);
			// Example: translation (100, 40) with box centre (90, 40) gives delta (10, 0); the
			// translation's Z is ignored.
			Vector2 delta = newPos - BoundingBox.GetCenter();
			_bbox.Move(delta);
		}
	}
}
