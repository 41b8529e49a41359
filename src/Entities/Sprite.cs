/*
 * Base for entities drawn as one textured sprite and tested for collision with a per-pixel alpha
 * mask. The constructor reads the texture once, enlarges its alpha mask to the scaled Size and
 * precomputes a mirrored copy, so toggling Flipped only switches which mask CollisionBits returns
 * and which sprite effect the display command carries.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Render;
using thaums.Physics;
using System.Collections.Generic;

namespace thaums.Entities
{
	class Sprite : Mob, IRenderable, ICollidable
	{
		protected readonly int texID;
		protected readonly Vector2  worldScale;
		private readonly Point screenScale;
		public bool Flipped;

		/// <summary>
		/// Each byte is the texel's raw alpha, 0 to 255, stored row-major at the scaled Size.
		/// </summary>
		private byte[] stdBits;
		private byte[] flipBits;

		protected Sprite(int texID, Point? scale = null) {
			this.texID = texID;
			var texture = Content.Textures.Data[texID];
			// worldScale goes to the renderer while screenScale sizes Size and the masks; with no
			// scale both are one.
			worldScale = scale?.ToVector2() ?? Vector2.One;
			screenScale = scale ?? new Point(1);
			Size = new Point(texture.Width * screenScale.X, texture.Height * screenScale.Y);
			Collisions = new List<Collision>();
			stdBits = GetCollisionBits(texture, screenScale);
			flipBits = GetFlippedBits(texture, screenScale, stdBits);
		}

		public Point Size { get; }
		public byte[] CollisionBits => Flipped ? flipBits : stdBits;
		public Color[] CollisionPixels => null;
		public List<Collision> Collisions { get; }
		public virtual bool IsCharacter => false;
		public virtual bool IsTerrain => false;
		public virtual bool CollidesWithCharacters => false;
		public virtual bool CollidesWithTerrain => false;
		public bool CollidedThisFrame { get; set; }
		public bool CollidedLastFrame { get; set; }

		static byte[] GetCollisionBits(Texture2D texture, Point scale) {
			var colors = new Color[texture.Width * texture.Height];
			texture.GetData(colors);
			var mask = new byte[texture.Width * texture.Height];
			for (int x = 0; x < texture.Width; x++) {
				for (int y = 0; y < texture.Height; y++) {
					mask[y * texture.Width + x] = colors[y * texture.Width + x].A;
				}
			}
			// Widens each row by repeating texels: width 3 with scale.X 2 turns a row a,b,c into
			// a,a,b,b,c,c.
			if (scale.X > 1) {
				var step1 = mask;
				mask = new byte[texture.Width * scale.X * texture.Height];
				for (int y = 0; y < texture.Height; y++) {
					for (int x = texture.Width - 1; x >= 0; x--) {
						for (int i = 0; i < scale.X; i++) {
							mask[y * texture.Width * scale.X + x * scale.X + i] = step1[y * texture.Width + x];
						}
					}
				}
			}
			// Then repeats each already-widened row scale.Y times, so height 2 with scale.Y 3
			// yields six rows.
			if (scale.Y > 1) {
				var step2 = mask;
				mask = new byte[texture.Width * scale.X * (texture.Height * scale.Y)];
				for (int x = 0; x < texture.Width * scale.X; x++) {
					for (int y = texture.Height - 1; y >= 0; y--) {
						for (int i = 0; i < scale.Y; i++) {
							mask[(y * scale.Y + i) * (texture.Width * scale.X) + x] = step2[y * texture.Width * scale.X + x];
						}
					}
				}
			}

			return mask;
		}

		/// <summary>
		/// Mirrors each row of the scaled mask: at scaled width 4, output column 0 reads input
		/// column 3.
		/// </summary>
		static byte[] GetFlippedBits(Texture2D texture, Point scale, byte[] bits) {
			var flipped = new byte[texture.Width * scale.X * (texture.Height * scale.Y)];
			for (int x = 0; x < texture.Width * scale.X; x++) {
				for (int y = 0; y < texture.Height * scale.Y; y++) {
					flipped[y * (texture.Width * scale.X) + x] = bits[y * (texture.Width * scale.X) + (texture.Width * scale.X - 1 - x)];
				}
			}
			return flipped;
		}

		/// <summary>
		/// Uses the truncated Location; the bounds ignore Flipped because the mask is mirrored
		/// within the same box.
		/// </summary>
		public Rectangle GetCollisionBounds() {
			return new Rectangle(this.Location.ToPoint(), Size);
		}

		public virtual IEnumerable<DisplayCommand> GetDisplayList() {
			yield return DisplayCommand.Sprite(texID, scale: worldScale, flip: Flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
		}

		public override string ToString() => GetType().Name;
	}
}
