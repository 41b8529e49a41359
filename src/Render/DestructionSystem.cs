/*
 * Keeps each destructible entity's terrain mask in step with collision damage, in two passes per
 * frame. Update clears every entity's dirty flag, then lets each terrain-colliding, non-character
 * target damage it and marks it dirty. Draw builds the GPU textures the first time it sees an
 * entity, while its Mask is still null. After that, Draw rebuilds them only for entities marked
 * dirty. Each entity's fringed result lives in the shared maskBuffers list at that entity's Index.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using thaums.Physics;
using Color = Microsoft.Xna.Framework.Color;

namespace thaums.Render {

	internal class DestructionSystem : System<IDestructible> {

		private readonly GraphicsDevice graphics;
		private readonly SpriteBatch batch;
		private readonly IList<RenderTarget2D> maskBuffers;

		public DestructionSystem(GameState state, GraphicsDevice graphics, IList<RenderTarget2D> maskBuffers)
			: base(state)
		{
			this.graphics = graphics;
			batch = new SpriteBatch(graphics);
			this.maskBuffers = maskBuffers;
		}

		public override void Update(Elapse delta) {
			foreach (IDestructible entity in Entities) {
				entity.IsMaskDirty = false;
				foreach (Collision c in entity.Collisions) {
					// Characters, and targets that do not collide with terrain, pass through
					// without causing damage.
					if (c.Target.CollidesWithTerrain && !c.Target.IsCharacter) {
						DestructionTests.DamageEntity(c.Target, entity);
						entity.IsMaskDirty = true;
					}
				}
			}
		}

		public override void Draw(GameTime gameTime) {
			for (int i = 0; i < Entities.Count; i ++) {
				UpdateMask(Entities[i]);
			}
		}

		private void UpdateMask(IDestructible entity) {
			if (entity.Mask == null) {
				Texture2D texture = Content.Textures.Data[entity.Texture];
				// The raw mask is only needed to cut the texture into Unfringed, so it is disposed
				// once that pass ends.
				using (RenderTarget2D mask = new RenderTarget2D(graphics, texture.Width, texture.Height)) {
					CreateUnscaledMask(mask, texture);
					entity.Unfringed = new RenderTarget2D(batch.GraphicsDevice, texture.Bounds.Width, texture.Bounds.Height);
					UpdateUnfringed(texture, entity.Unfringed, mask);
				}
				// Index is the slot this entity is about to append: 0 for the first entity, 1 for
				// the next.
				entity.Index = maskBuffers.Count;
				maskBuffers.Add(new RenderTarget2D(batch.GraphicsDevice, texture.Width, texture.Height));
				CreateFringed(entity.Unfringed, maskBuffers[entity.Index]);
				entity.Unfringed.GetData(entity.CollisionPixels);
				// CollisionBits must hold at least as many elements as CollisionPixels, and it
				// keeps only the alpha of each pixel.
				for (int i = 0; i < entity.CollisionPixels.Length; i ++) {
					entity.CollisionBits[i] = entity.CollisionPixels[i].A;
				}
				entity.Mask = new Texture2D(graphics, texture.Width, texture.Height, false, SurfaceFormat.Color);
				entity.Mask.SetData(entity.CollisionPixels);
				// Rendering into targets leaves one bound, and null returns drawing to the back
				// buffer.
				batch.GraphicsDevice.SetRenderTarget(null);
			} else if (entity.IsMaskDirty) {
				entity.Mask.SetData(entity.CollisionPixels);
				// The previous fringed buffer is cut again through the re-uploaded mask, then
				// fringed back into the same buffer.
				UpdateUnfringed(maskBuffers[entity.Index], entity.Unfringed, entity.Mask);
				UpdateFringed(entity.Unfringed, maskBuffers[entity.Index]);
				graphics.SetRenderTarget(null);
			}
		}

		private void CreateUnscaledMask(RenderTarget2D mask, Texture2D texture) {
			graphics.SetRenderTarget(mask);
			graphics.Clear(Color.Transparent);
			batch.Begin(effect: Content.Shaders.PlatformGenmask);
			batch.Draw(texture, Vector2.Zero, Color.White);
			batch.End();
		}

		private void CreateFringed(Texture2D unfringed, RenderTarget2D fringed) {
			Content.Shaders.PlatformFringe.Parameters["ViewportResolution"].SetValue(new Vector2(fringed.Width, fringed.Height));
			Content.Shaders.PlatformFringe.Parameters["FringeColour"].SetValue(new Vector4(1f, 0.8f, 0.3f, 1f));
			graphics.SetRenderTarget(fringed);
			graphics.Clear(Color.Transparent);
			batch.Begin(effect: Content.Shaders.PlatformFringe);
			batch.Draw(unfringed, Vector2.Zero, Color.White);
			batch.End();
		}

		private void UpdateUnfringed(Texture2D texture, RenderTarget2D unfringed, Texture2D mask) {
			Content.Shaders.PlatformMask.Parameters["MaskSampler+MaskTexture"].SetValue(mask);
			graphics.SetRenderTarget(unfringed);
			graphics.Clear(Color.Transparent);
			batch.Begin(effect: Content.Shaders.PlatformMask);
			batch.Draw(texture, Vector2.Zero, Color.White);
			batch.End();
		}

		private void UpdateFringed(Texture2D unfringed, RenderTarget2D fringed) {
			// FringeColour is not set here, so it keeps the value CreateFringed gave the shared
			// effect.
			Content.Shaders.PlatformFringe.Parameters["ViewportResolution"].SetValue(new Vector2(fringed.Width, fringed.Height));
			graphics.SetRenderTarget(fringed);
			graphics.Clear(Color.Transparent);
			batch.Begin(effect: Content.Shaders.PlatformFringe);
			batch.Draw(unfringed, Vector2.Zero, Color.White);
			batch.End();
		}

	}
}
