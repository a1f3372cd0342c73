using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BasicXNAProject.Tests
{
    /// <summary>
    /// The rules that the program's features rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void AmbientVolumesGetTheGlobalIncrease()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            AutoplayManager autoplay = GameRun.Get<AutoplayManager>(game, "mAutoplayManager");
            Autoplay crowd = GameRun.Get<IList>(autoplay, "mActiveAutoplays").Cast<Autoplay>().Single(sound => sound.mAutoPlaySetting.mSoundEffect == game.mRenderObjects.mCityCrowdLoop);
            // Set up at 0.4 to 0.4, faded in over 0.4 seconds: 0.2 louder.
            Assert.Equal(0.6f, crowd.mEffectInstance.Volume, 0.001f);
        }

        [Fact]
        public void BloomFadeKeepsThePreviousFramesBlur()
        {
            Game1 game = GameRun.Start();
            GameRun.ChooseScene(game, Keys.Right);
            GameRun.Frames(game, 3);
            // The fade target is cleared to red, then last frame's blur is drawn over all of it: no red
            // shows in a grey scene.
            Texture2D fade = game.mBloomAndBlur.mFadeBlur;
            Color[] texels = new Color[fade.Width * fade.Height];
            fade.GetData(texels);
            Color middle = texels[texels.Length / 2];
            Assert.Equal(middle.R, middle.G);
        }
    }
}
