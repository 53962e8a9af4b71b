/*
 * Batches textured, coloured and rotated quads drawn in 3D space. Draw, called between Begin and
 * End, queues a sprite. End sorts the queue, writes each sprite as 4 vertices and 6 indices into
 * shared arrays, and hands each same-texture run to DrawBuckets. DrawBuckets draws the run with a
 * BasicEffect, using the view and projection passed to End. LoadContent must run first to supply
 * the device, vertex declaration and effect, and queued sprites last only until the next Begin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pelleza {
	public class UniSpriteBatch {
		/// <summary>
		/// Each sprite takes 4 vertices and 6 indices. A texture run is drawn in parts of at most
		/// 1000 sprites (4000 vertices, 6000 indices).
		/// </summary>
		private const int MaxSprites = 1000;
		/// <summary>
		/// Sized for exactly MaxSprites quads. End flushes once vertCount reaches this length, so
		/// writes never run past the end.
		/// </summary>
		private VertexPositionColorTexture[] _vertices = new VertexPositionColorTexture[4 * MaxSprites];
		private int[] _indices = new int[6 * MaxSprites];
		private List<Sprite> _sprites = new List<Sprite>();
		private BasicEffect _effect;
		private GraphicsDevice _graphicsDevice;
		private ContentManager _content;
		private VertexDeclaration _vertexDecl;

		/// <summary>
		/// Queued copy of one Draw call: Position is the quad's centre and Size its full width and
		/// height.
		/// </summary>
		private struct Sprite {
			public Vector2 Position;
			public Vector2 Size;
			public Single Rotation;
			public Single Depth;
			public Texture2D Texture;
			public SpriteEffects Effect;
			public Color Color;

			public Sprite(Texture2D texture, Vector2 position, Vector2 size, Single rotation, Single depth, Color color, SpriteEffects effect) {
				this.Texture = texture;
				this.Position = position;
				this.Size = size;
				this.Rotation = rotation;
				this.Depth = depth;
				this.Color = color;
				this.Effect = effect;
			}

			/// <summary>
			/// Sorts by depth, then texture name, then X, then Y. Because depth comes first,
			/// texture runs only group within equal depths, so one texture used at several depths
			/// takes several draws.
			/// </summary>
			public static int Compare(Sprite a, Sprite b) {
				int result = a.Depth.CompareTo(b.Depth);
				if (result != 0) {
					return (result);
				}

				result = a.Texture.Name.CompareTo(b.Texture.Name);
				if (result != 0) {
					return (result);
				}

				result = a.Position.X.CompareTo(b.Position.X);
				if (result != 0) {
					return (result);
				}

				return (a.Position.Y.CompareTo(b.Position.Y));
			}
		}

		public void LoadContent(GraphicsDevice device, ContentManager content) {
			_graphicsDevice = device;
			_content = content;

			_vertexDecl = new VertexDeclaration(_graphicsDevice, VertexPositionColorTexture.VertexElements);

			_effect = new BasicEffect(device, null);
		}

		public void Begin() {
			_sprites.Clear();
		}

		public Vector3 ToVec3(Vector2 v, float z) {
			return new Vector3(v.X, v.Y, z);
		}

		public void End(Matrix viewMatrix, Matrix projMatrix) {
			// An empty queue draws nothing and leaves device state untouched.
			if (_sprites.Count == 0) {
				return;
			}

			// A single sprite needs no sorting.
			if (_sprites.Count > 1) {
				_sprites.Sort(new Comparison<Sprite>(Sprite.Compare));
			}

			// Kept in fields because DrawBuckets reads them for every flushed run.
			_viewMatrix = viewMatrix;
			_projMatrix = projMatrix;

			// With no culling, rotated quads draw whatever their winding ends up as. Depth is
			// tested but not written, so later sprites in sort order draw over earlier ones
			// instead of hiding behind them.
			_graphicsDevice.RenderState.CullMode = CullMode.None;
			_graphicsDevice.RenderState.DepthBufferEnable = true;
			_graphicsDevice.RenderState.DepthBufferWriteEnable = false;

			Texture2D currTexture = _sprites[0].Texture;
			int vertCount = 0, idxCount = 0;

			foreach (Sprite currSprite in _sprites) {
				// On a texture change, or once the arrays are full, the finished run is flushed and
				// the counts reset, so every run is built from index 0 of the shared arrays.
				if (currTexture != currSprite.Texture || vertCount == _vertices.Length) {
					DrawBuckets(currTexture, vertCount, idxCount);
					currTexture = currSprite.Texture;
					idxCount = 0;
					vertCount = 0;
				}

				Matrix rotTFormMat = Matrix.CreateRotationZ(currSprite.Rotation);
				// Corners around the centre before rotation: Size (20, 10) gives (-10, 5), (10,
				// 5), (10, -5) and (-10, -5). Each corner is then rotated about Z by Rotation,
				// moved to Position and placed at z = Depth.
				Vector2 v0 = new Vector2(-currSprite.Size.X * 0.5f, currSprite.Size.Y * 0.5f);
				Vector2 v1 = new Vector2(currSprite.Size.X * 0.5f,  currSprite.Size.Y * 0.5f);
				Vector2 v2 = new Vector2(currSprite.Size.X * 0.5f, -currSprite.Size.Y * 0.5f);
				Vector2 v3 = new Vector2(-currSprite.Size.X * 0.5f, -currSprite.Size.Y * 0.5f);
				_vertices[vertCount + 0].Position = ToVec3(currSprite.Position + Vector2.Transform(v0, rotTFormMat), currSprite.Depth);
				_vertices[vertCount + 1].Position = ToVec3(currSprite.Position + Vector2.Transform(v1, rotTFormMat), currSprite.Depth);
				_vertices[vertCount + 2].Position = ToVec3(currSprite.Position + Vector2.Transform(v2, rotTFormMat), currSprite.Depth);
				_vertices[vertCount + 3].Position = ToVec3(currSprite.Position + Vector2.Transform(v3, rotTFormMat), currSprite.Depth);

				_vertices[vertCount].TextureCoordinate = new Vector2(0, 0);
				_vertices[vertCount + 1].TextureCoordinate = new Vector2(1, 0);
				_vertices[vertCount + 2].TextureCoordinate = new Vector2(1, 1);
				_vertices[vertCount + 3].TextureCoordinate = new Vector2(0, 1);

				// Each flag mirrors one texture axis: the first swaps the corners' Y values 0 and
				// 1, the second their X values. With both set, the image is turned half a turn.
				if ((currSprite.Effect & SpriteEffects.FlipHorizontally) != 0) {
					_vertices[vertCount + 0].TextureCoordinate.Y = 1;
					_vertices[vertCount + 1].TextureCoordinate.Y = 1;
					_vertices[vertCount + 2].TextureCoordinate.Y = 0;
					_vertices[vertCount + 3].TextureCoordinate.Y = 0;
				}

				if ((currSprite.Effect & SpriteEffects.FlipVertically) != 0) {
					_vertices[vertCount + 0].TextureCoordinate.X = 1;
					_vertices[vertCount + 1].TextureCoordinate.X = 0;
					_vertices[vertCount + 2].TextureCoordinate.X = 0;
					_vertices[vertCount + 3].TextureCoordinate.X = 1;
				}

				_vertices[vertCount + 0].Color = currSprite.Color;
				_vertices[vertCount + 1].Color = currSprite.Color;
				_vertices[vertCount + 2].Color = currSprite.Color;
				_vertices[vertCount + 3].Color = currSprite.Color;

				// Two triangles per quad, using corners 0-1-3 and 3-1-2. For the second sprite in
				// a run (vertCount 4) the indices are 4, 5, 7, 7, 5, 6.
				_indices[idxCount + 0] = vertCount;
				_indices[idxCount + 1] = vertCount + 1;
				_indices[idxCount + 2] = vertCount + 3;
				_indices[idxCount + 3] = vertCount + 3;
				_indices[idxCount + 4] = vertCount + 1;
				_indices[idxCount + 5] = vertCount + 2;

				vertCount += 4;
				idxCount += 6;
			}

			// Flushes the last run, which the loop itself never draws.
			DrawBuckets(currTexture, vertCount, idxCount);
		}

		/// <summary>
		/// Draws the first vertexCount vertices as indexCount / 3 triangles, so the counts must
		/// describe the run just written. A zero vertex count returns at once.
		/// </summary>
		private void DrawBuckets(Texture2D texture, int vertexCount, int indexCount) {
			if (vertexCount == 0) {
				return;
			}

			_graphicsDevice.VertexDeclaration = _vertexDecl;

			_graphicsDevice.RenderState.DepthBufferEnable = true;
			_graphicsDevice.RenderState.AlphaBlendEnable = true;

			_effect.Begin();
			_effect.LightingEnabled = false;
			_effect.VertexColorEnabled = true;
			_effect.Texture = texture;
			_effect.TextureEnabled = true;
			_effect.View = _viewMatrix;
			_effect.Projection = _projMatrix;
			// World is identity because End has already placed the vertex positions in world
			// space.
			_effect.World = Matrix.Identity;

			foreach (EffectPass pass in _effect.CurrentTechnique.Passes) {
				pass.Begin();

				_graphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList,
				   _vertices, 0, vertexCount, _indices, 0, indexCount / 3);

				pass.End();
			}

			_effect.End();
		}

		private Matrix _viewMatrix;
		private Matrix _projMatrix;

		/// <summary>
		/// Only queues the sprite; nothing is drawn until End. texture must not be null, because
		/// the sort can read its Name.
		/// </summary>
		public void Draw(Texture2D texture, Vector2 position, Vector2 size, Single rotation, Single depth, Color color, SpriteEffects effect) {
			_sprites.Add(new Sprite(texture, position, size, rotation, depth, color, effect));
		}
	}
}
