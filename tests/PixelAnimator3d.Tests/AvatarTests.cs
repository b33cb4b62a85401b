/*
 * Round-trips one avatar scene instance through Save and the BinaryReader constructor, checking
 * the look bytes, the animation type and that reading consumes exactly the bytes written.
 */
using System.IO;
using CustomAvatarAnimation;
using SceneComponents;
using Xunit;

namespace PixelAnimator3d.Tests
{
    /// <summary>
    /// Avatars placed in scenes, through the game's own scene instance code.
    /// </summary>
    public class AvatarTests
    {
        [Fact]
        public void SavedAvatarInstanceReadsBackWithItsLookAndAnimation()
        {
            TestGame.Start();
            byte[] look = { 9, 200, 31, 77, 140, 3 };
            MemoryStream file = new MemoryStream();
            new AnimComponentInstance(look, AnimationType.Dance_Sway).Save(new BinaryWriter(file));

            // Rewind so the read starts at the first saved byte.
            file.Position = 0;
            AnimComponentInstance read = new AnimComponentInstance(new BinaryReader(file), null, null, null);

            Assert.Equal(look, read.Avatar.Description.Description);
            Assert.Equal(AnimationType.Dance_Sway, read.Avatar.AnimType);
            // Position at length means every saved byte was read, no more.
            Assert.Equal(file.Length, file.Position);
        }
    }
}
