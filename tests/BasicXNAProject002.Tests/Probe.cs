using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using BasicXNAProject;
namespace BasicXNAProject002.Tests
{
    public class Probe
    {
        ITestOutputHelper o; public Probe(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Look()
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            using Game1 game = GameRun.Start();
            o.WriteLine("start " + sw.ElapsedMilliseconds);
            o.WriteLine("discard " + GraphicsDevice.DiscardColor + " pp usage " + game.GraphicsDevice.PresentationParameters.RenderTargetUsage);
            GameRun.Press(game, Keys.A);
            GameRun.Frames(game, 150);
            o.WriteLine("150 frames " + sw.ElapsedMilliseconds);
            o.WriteLine("scape " + GameRun.Get<object>(game, "mCurrentSoundScape"));
            var rt = GameRun.Get<ResolveTexture2D>(game, "mResolveTex");
            Color[] c = new Color[rt.Width * rt.Height]; rt.GetData(c);
            o.WriteLine("resolve centre " + c[360 * 1280 + 640] + " corner " + c[0]);
        }
    }
}
