/*
 * Draws every renderable entity's display list each frame, then the shared UI list. Entities are
 * drawn in world space through WorldTransform and the Sprite shader; the UI list uses an
 * untransformed batch. While the debug overlay is on, Update and Draw also keep rolling averages
 * of update and frame rates and publish them to the shared stats. A pulse value stepped on each
 * Draw is passed to the sprite shader.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using thaums.Content;

namespace thaums.Render
{
    class RenderSystem : System<IRenderable>
    {
        readonly GraphicsDevice graphics;
        readonly SpriteBatch batch;
        readonly IReadOnlyList<RenderTarget2D> maskBuffers;
        readonly IReadOnlyList<DisplayCommand> uiList;

        /// <summary>
        /// Averages cover the last 120 samples; seeding them with 60 makes the averages start at 60
        /// rather than ramp up from zero.
        /// </summary>
        const int WINDOW_SIZE = 120;
        readonly double[] frames;
        readonly double[] updates;
        int frame;
        int update;
        double fps;
        double ups;

        public RenderSystem(
            GameState state,
            GraphicsDevice graphics,
            IReadOnlyList<RenderTarget2D> maskBuffers,
            IReadOnlyList<DisplayCommand> uiList
        ) : base(state)
        {
            this.graphics = graphics;
            this.batch = new SpriteBatch(graphics);

            this.maskBuffers = maskBuffers;
            this.uiList = uiList;

            frames = new double[WINDOW_SIZE];
            updates = new double[WINDOW_SIZE];
            for (var i = 0; i < WINDOW_SIZE; i++)
                frames[i] = updates[i] = 60d; // Assume framerate guarantees (60fps draw and update).
        }

        /// <summary>
        /// The pulse moves by 0.025 per Draw between 0.5 and 1, about 20 draws each way, so its
        /// speed follows the frame rate.
        /// </summary>
        const float pulseChange = 0.025f;
        bool pulseNegative = true;
        float pulseValue = 1;

        public override void Update(Elapse delta)
        {
            // A tick with no elapsed time adds no sample, which would be infinite.
            if (State.DebugOverlay && delta.RealtimeElapsed > 0)
            {
                // A 0.02 s update gives a sample of 50; the ring index wraps at WINDOW_SIZE.
                updates[update++] = 1 / delta.RealtimeElapsed;
                if (update == WINDOW_SIZE)
                    update = 0;
                ups = 0;
                for (var i = 0; i < WINDOW_SIZE; i++)
                    ups += updates[i];
                ups /= WINDOW_SIZE;
                State.Stats.UPS = ups;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (State.DebugOverlay && gameTime.ElapsedGameTime > TimeSpan.Zero)
            {
                frames[frame++] = 1 / gameTime.ElapsedGameTime.TotalSeconds;
                if (frame == WINDOW_SIZE)
                    frame = 0;
                fps = 0;
                for (var i = 0; i < WINDOW_SIZE; i++)
                    fps += frames[i];
                fps /= WINDOW_SIZE;
                State.Stats.FPS = fps;
            }

            if (pulseNegative)
            {
                pulseValue -= pulseChange;
                if (pulseValue <= 0.5f)
                    pulseNegative = false;
            }
            else
            {
                pulseValue += pulseChange;
                if (pulseValue >= 1f)
                    pulseNegative = true;
            }

            Shaders.Sprite.Parameters["PulseValue"].SetValue(pulseValue);

            graphics.Clear(new Color(73, 73, 115));

            batch.Begin(transformMatrix: State.WorldTransform, effect: Shaders.Sprite);
            foreach (var entity in Entities)
            {
                var location = entity.Location;
                var orientation = entity.Orientation;
                foreach (var command in entity.GetDisplayList())
                    SubmitCommand(command, location, orientation);
            }
            batch.End();

            // The default batch has no transform, so UI offsets are window pixels.
            batch.Begin();
            foreach (var command in uiList)
                SubmitCommand(command, Vector2.Zero, 0);
            batch.End();

        }

        void SubmitCommand(DisplayCommand command, Vector2 location, float orientation)
        {
            switch (command.Type)
            {
                case CommandType.DrawImage:
                    // Any tag other than "content" indexes the mask buffers.
                    var texture = command.CommandParam2 == "content" ? Textures.Data[command.CommandParam1] : maskBuffers[command.CommandParam1];
                    var origin = new Vector2(texture.Width / 2, texture.Height / 2);
                    // The destination is shifted by half the scaled size because the origin is the
                    // texture centre. For a 64-wide texture at scale 1 and x 100, destination x is
                    // 132, so the sprite covers 100 to 164 and rotates about its centre.
                    var destination = new Rectangle(
                        (int)((location + command.Offset).X + texture.Bounds.Width * command.Scale.X / 2),
                        (int)((location + command.Offset).Y + texture.Bounds.Height * command.Scale.Y / 2),
                        (int)(texture.Bounds.Width * command.Scale.X),
                        (int)(texture.Bounds.Height * command.Scale.Y));

                    batch.Draw(
                        texture,
                        destination,
                        null,
                        command.ShaderEffect,
                        orientation,
                        origin,
                        command.Flip,
                        0);

                    break;
                case CommandType.DrawText:
                    var font = Fonts.Data[command.CommandParam1];
                    // Text has a zero origin, so location plus offset is its top-left corner and
                    // rotation pivots there.
                    batch.DrawString(
                        font,
                        command.CommandParam2,
                        location + command.Offset,
                        command.ShaderEffect,
                        orientation,
                        Vector2.Zero,
                        command.Scale,
                        command.Flip,
                        0);

                    break;
                case CommandType.DrawBox:
                    var pixel = Textures.Data[Textures.Pixel];
                    // Entity location and orientation are ignored, so a box's Offset is absolute
                    // within whichever batch draws it.
                    batch.Draw(pixel, new Rectangle(command.Offset.ToPoint(), command.Scale.ToPoint()), command.ShaderEffect); // Don't support rotation.
                    break;

            }
        }
    }
}
