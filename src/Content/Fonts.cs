/*
 * Keeps the game's fonts, shaders, textures and sounds in static tables so other code can refer to
 * them by small integer IDs or by named fields. Each ID is given out during type initialisation by
 * post-incrementing a private counter in field order, so the counter ends equal to the number of
 * IDs and is then used to size the Data array declared after them. The Load methods must run
 * before any entry is read, because every slot and field stays null until then.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace thaums.Content
{
    static class Fonts
    {
        /// <summary>
        /// Static initialisers run in textual order, so Choco12 gets 0, Choco18 gets 1, and so on
        /// up to AlphaWizard128 at 4.
        /// </summary>
        static int fontID;

        public readonly static int Choco12 = fontID++;
        public readonly static int Choco18 = fontID++;
        public readonly static int Choco36 = fontID++;
        public readonly static int Choco72 = fontID++;
        public readonly static int AlphaWizard128 = fontID++;

        /// <summary>
        /// Declared after the IDs, so fontID already holds 5 when the array is sized; moved above
        /// them, the array would have zero length and Load would throw on its first store.
        /// </summary>
        public static readonly SpriteFont[] Data = new SpriteFont[fontID];
        
        public static void Load(ContentManager content)
        {
            // Each slot is filled by its ID, and the asset paths are relative to the
            // ContentManager's root directory.
            Data[Choco12] = content.Load<SpriteFont>("fonts/choco-12");
            Data[Choco18] = content.Load<SpriteFont>("fonts/choco-18");
            Data[Choco36] = content.Load<SpriteFont>("fonts/choco-36");
            Data[Choco72] = content.Load<SpriteFont>("fonts/choco-72");
            Data[AlphaWizard128] = content.Load<SpriteFont>("fonts/alphawizard-128");
        }
    }

    /// <summary>
    /// Shaders are plain fields rather than indexed slots, and each one is null until Load runs.
    /// </summary>
    static class Shaders
    {
        public static Effect PlatformGenmask;
        public static Effect PlatformMask;
        public static Effect PlatformFringe;

        public static Effect Sprite;

        public static void Load(ContentManager content)
        {
            PlatformGenmask = content.Load<Effect>("shaders/platform-mask-generate");
            PlatformMask = content.Load<Effect>("shaders/platform-mask");
            PlatformFringe = content.Load<Effect>("shaders/platform-fringe");

            Sprite = content.Load<Effect>("shaders/sprite");
        }
    }

    static class Textures
    {
        /// <summary>
        /// Uses the same counter scheme as Fonts, with one ID per texture in declaration order.
        /// </summary>
        static int texID;

        public static readonly int Pixel = texID++;

        public static readonly int Wiz1 = texID++;
        public static readonly int Wiz2 = texID++;

        public static readonly int ParticleCircle = texID++;
        public static readonly int ParticleDiamond = texID++;
        public static readonly int ParticleStar = texID++;

        public static readonly int Background = texID++;
        public static readonly int ForegroundBottom = texID++;
        public static readonly int ForegroundPlatform1 = texID++;
        public static readonly int ForegroundPlatform2 = texID++;
        public static readonly int ForegroundPlatform3 = texID++;
        public static readonly int ForegroundPlatform4 = texID++;
        public static readonly int ForegroundPlatform5 = texID++;
        public static readonly int ForegroundPlatform6 = texID++;

        public static readonly int Fireball = texID++;

        /// <summary>
        /// Sized after all IDs are assigned, which gives one slot per ID, from Pixel at 0 through
        /// Fireball at 14, for 15 in all.
        /// </summary>
        public static readonly Texture2D[] Data = new Texture2D[texID];

        public static void Load(ContentManager content, GraphicsDevice gpu)
        {
            // Pixel is built in code rather than loaded: a 1x1 white texture that can be scaled
            // and tinted to draw filled rectangles.
            Data[Pixel] = new Texture2D(gpu, 1, 1);
            Data[Pixel].SetData(new[] { Color.White });

            // The load order here differs from the ID order, which is harmless because every store
            // is indexed by its ID.
            Data[ParticleCircle] = content.Load<Texture2D>("textures/circle");
            Data[ParticleDiamond] = content.Load<Texture2D>("textures/diamond");
            Data[ParticleStar] = content.Load<Texture2D>("textures/star");

            Data[Wiz1] = content.Load<Texture2D>("textures/wiz-realistic-1");
            Data[Wiz2] = content.Load<Texture2D>("textures/wiz-realistic-2");

            Data[Background] = content.Load<Texture2D>("textures/battlefield-background");
            Data[ForegroundBottom] = content.Load<Texture2D>("textures/battlefield-foreground-bottom");
            Data[ForegroundPlatform1] = content.Load<Texture2D>("textures/battlefield-platform-1@281x535");
            Data[ForegroundPlatform2] = content.Load<Texture2D>("textures/battlefield-platform-2@556x386");
            Data[ForegroundPlatform3] = content.Load<Texture2D>("textures/battlefield-platform-3@1366x531");
            Data[ForegroundPlatform4] = content.Load<Texture2D>("textures/battlefield-platform-4@1107x385");
            Data[ForegroundPlatform5] = content.Load<Texture2D>("textures/battlefield-platform-5@829x232");
            Data[ForegroundPlatform6] = content.Load<Texture2D>("textures/battlefield-platform-6@832x535");

            Data[Fireball] = content.Load<Texture2D>("textures/fireball-effect");
        }
    }

    static class Sounds
    {
        /// <summary>
        /// Each sound is held as a single SoundEffectInstance, so each sound has one playback
        /// state; ActionSystem reads Fireball.State and LightningBolt.State to accept cast input
        /// only once the previous sound has stopped.
        /// </summary>
        public static Microsoft.Xna.Framework.Audio.SoundEffectInstance
            Fireball,
            Boom,
            LightningBolt,
            OhNo;

        public static void Load(ContentManager content)
        {
            // CreateInstance gives each sound its own instance, whose State tells callers whether
            // it is still playing.
            Boom = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("sounds/boom").CreateInstance();
            Fireball = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("sounds/fireball").CreateInstance();
            LightningBolt = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("sounds/lightning-bolt").CreateInstance();
            OhNo = content.Load<Microsoft.Xna.Framework.Audio.SoundEffect>("sounds/ohno").CreateInstance();
        }
    }
}
