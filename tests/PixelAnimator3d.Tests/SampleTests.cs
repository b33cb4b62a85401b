using System.Collections.Generic;
using System.IO;
using SceneComponents;
using Screens;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// The bundled sample scenes, read as LoadSampleScreen reads them.
    /// </summary>
    public class SampleTests
    {
        [Fact]
        public void EverySampleLoadsWithItsSampleProps()
        {
            Game1 game = TestGame.Start();
            string[] files = Directory.GetFiles("Samples");
            Assert.Equal(6, files.Length);
            foreach (string file in files)
            {
                SceneEditor scene = new SceneEditor(new BinaryReader(File.OpenRead(file)), "", game.GraphicsDevice, null, null, null);

                // A sample prop missing from Sample Props throws while reading; each scene places at least one.
                List<AnimComponentInstance> instances = TestGame.Field<List<AnimComponentInstance>>(scene, "m_instances");
                Assert.NotEmpty(instances);
                Assert.All(instances, i => Assert.Equal("Sample Props", i.AnimFolder));
                Assert.InRange(scene.EndTime, 1000, 10000);
            }
        }
    }
}
