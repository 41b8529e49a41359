/*
 * Checks asset loading on the shared game fixture's thread. The first test checks that the game's
 * content manager is the packed one and that every named font, texture, shader and sound loads.
 * The second test checks that, with no Content folder beside the working directory, assets come
 * from a Content.xnbz zip. In that zip, a name is looked up under the platform prefix and the
 * shared prefix given to the manager.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using thaums.Content;
using Xunit;

namespace thaums.Tests
{
    [Collection("Game")]
    public class ContentTests
    {
        readonly GameFixture fixture;

        public ContentTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void GameLoadsEveryAssetItNames()
        {
            fixture.Do(game =>
            {
                Assert.IsType<PackedContentManager>(game.Content);
                Assert.All(Fonts.Data, Assert.NotNull);
                Assert.All(Textures.Data, Assert.NotNull);
                Assert.All(new[] { Shaders.PlatformGenmask, Shaders.PlatformMask, Shaders.PlatformFringe, Shaders.Sprite }, Assert.NotNull);
                Assert.All(new[] { Sounds.Boom, Sounds.Fireball, Sounds.LightningBolt, Sounds.OhNo }, Assert.NotNull);
                // The world is exactly as large as the background texture.
                Assert.Equal(Textures.Data[Textures.Background].Bounds, game.State.WorldBounds);
            });
        }

        [Fact]
        public void WithoutAContentFolderAssetsComeFromThePackedArchive()
        {
            fixture.Do(game =>
            {
                // Resolved before the working directory changes, so the built .xnb files can still
                // be found to fill the zip.
                var built = Path.GetFullPath("Content");
                var folder = Directory.CreateTempSubdirectory().FullName;
                using (var zip = ZipFile.Open(Path.Combine(folder, "Content.xnbz"), ZipArchiveMode.Create))
                {
                    // A different texture under the name, to tell the archive's entry from the build's.
                    zip.CreateEntryFromFile(Path.Combine(built, "textures/fireball-effect.xnb"), "gl/textures/circle.xnb");
                    // The zip holds the texture under the platform prefix and the sound under the
                    // shared prefix, so each lookup path is tested.
                    zip.CreateEntryFromFile(Path.Combine(built, "sounds/boom.xnb"), "common/sounds/boom.xnb");
                }

                var home = Directory.GetCurrentDirectory();
                // From the temp folder, a Content folder does not exist but Content.xnbz does, so
                // the manager has to read the zip.
                Directory.SetCurrentDirectory(folder);
                try
                {
                    var content = new PackedContentManager(game.Services, "gl", "common") { RootDirectory = "Content" };
                    // The expected width is that of the texture stored under the circle name, so a
                    // texture from the built folder would fail here.
                    Assert.Equal(128, content.Load<Texture2D>("textures/circle").Width);
                    Assert.NotNull(content.Load<SoundEffect>("sounds/boom"));
                    content.Unload();
                    // Loading again after Unload opens the archive anew.
                    Assert.Equal(128, content.Load<Texture2D>("textures/circle").Width);
                    content.Unload();
                }
                finally
                {
                    // The working directory is process-wide, so it is restored before the temp
                    // folder is deleted and later tests run.
                    Directory.SetCurrentDirectory(home);
                    Directory.Delete(folder, true);
                }
            });
        }
    }
}
