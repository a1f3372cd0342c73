/*
 * Exercises PG2DParticleSystem, a fixed pool of particles whose size is the last argument to Init.
 * Every test runs on the shared graphics thread because textures and SpriteBatch need a
 * GraphicsDevice. AddDirectionalExpandingParticle takes a free slot and returns its index, Update
 * counts down delays, moves, scales, fades and frees particles, and Render draws the live ones.
 * The tests read getNumUsedParticles and the maParticle slots to check that each slot is freed
 * once, whether by age, shrinking, Render culling, reset or reuse.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XNACommon.Tests
{
    public class ParticleTests
    {
        static Texture2D WhiteTexture(GraphicsDevice gd)
        {
            // White pixels with colour Vector4.One make drawn particles show up bright against a
            // black clear.
            var lTexture = new Texture2D(gd, 4, 4);
            lTexture.SetData(Enumerable.Repeat(Color.White, 16).ToArray());
            return lTexture;
        }

        [Fact]
        public void AddedParticleWaitsMovesGrowsFadesAndFreesItsSlot()
        {
            GraphicsThread.Run(gd =>
            {
                var ps = new PG2DParticleSystem();
                ps.Init(16f / 9f, null, new SpriteBatch(gd), 4);

                // 002's form: 11 arguments, Vector2 positions; then 003's with a delay.
                ps.AddDirectionalExpandingParticle(new Vector2(0, 0), Vector2.Zero, WhiteTexture(gd), false, false, 1, 10, Vector4.One, 0, 1, 0);
                int id = ps.AddDirectionalExpandingParticle(new Vector2(100, 100), new Vector2(10, 0), WhiteTexture(gd), true, true, 1.0f, 2.0f, Vector4.One, 0.0f, 1.5f, 1.0f, 0.5f);
                // p is the pooled object itself, so the asserts below read its live state after
                // each Update.
                PG2DParticle p = ps.maParticle[id];
                p.mGravityDir.Y = 20.0f;
                Assert.True(p.mbActive);
                Assert.Equal(2, ps.getNumUsedParticles());

                ps.Update(0.25f, Vector2.Zero);
                ps.Update(0.25f, Vector2.Zero);
                // Two steps of 0.25 use up the 0.5 s delay.
                Assert.Equal(new Vector3(100, 100, 0), p.mPos);   // delay counted down, not moved

                ps.Update(0.5f, Vector2.Zero);
                // momentum (10,0) + gravity (0,20)*0.5, times friction 0.98, moves it for 0.5 s
                Assert.Equal(100 + 9.8f * 0.5f, p.mPos.X, 3);
                // (10, 0) + (0, 20) * 0.5 = (10, 10), times 0.98 = (9.8, 9.8), times 0.5 s gives
                // 104.9 on both axes.
                Assert.Equal(100 + 9.8f * 0.5f, p.mPos.Y, 3);
                Assert.Equal(1.5f, p.mrScale, 3);                  // grew at 1/s up to its maximum
                // Alpha is 1 - 0.5 / 2 = 0.75: only the 0.5 s after the delay counts toward the
                // life.
                Assert.Equal(0.75f, p.mColor.W, 3);                // a quarter of its 2 s life gone
                Assert.True(p.mrRotation > 0);                     // faces its momentum

                // 0.5 + 1.5 = 2 s of life used up; the first particle, with a 10 s life, keeps the
                // count at 1.
                ps.Update(1.5f, Vector2.Zero);
                Assert.False(p.mbActive);
                Assert.Equal(1, ps.getNumUsedParticles());
            });
        }

        [Fact]
        public void RenderDrawsLiveParticlesThroughTheCallersSpriteBatch()
        {
            GraphicsThread.Run(gd =>
            {
                var ps = new PG2DParticleSystem();
                ps.Init(16f / 9f, null, new SpriteBatch(gd), 8);
                Texture2D lTexture = WhiteTexture(gd);
                ps.AddDirectionalExpandingParticle(new Vector2(10, 10), Vector2.Zero, lTexture, false, false, 1, 10, Vector4.One, 0, 1, 0);
                // A delay of 5 s keeps this one undrawn.
                ps.AddDirectionalExpandingParticle(new Vector2(30, 10), Vector2.Zero, lTexture, false, false, 1, 10, Vector4.One, 0, 1, 0, 5.0f);
                // A life of 0 ends this one on the first Update.
                ps.AddDirectionalExpandingParticle(new Vector2(50, 10), Vector2.Zero, lTexture, false, false, 1, 0, Vector4.One, 0, 1, 0);
                ps.Update(0.1f, Vector2.Zero);

                // 004's Render(blend, sort) and 002's Render(blend)
                Color[] laShot = RenderToTarget(gd, () => ps.Render(SpriteBlendMode.Additive, SpriteSortMode.Deferred));
                Color[] laShot2 = RenderToTarget(gd, () => ps.Render(SpriteBlendMode.Additive));
                foreach (Color[] la in new[] { laShot, laShot2 })
                {
                    // The shot is row by row, 64 pixels wide, so row 10 times 64 plus column gives
                    // the pixel under each particle.
                    Assert.True(la[10 * 64 + 10].R > 200);         // live
                    Assert.Equal(Color.Black, la[10 * 64 + 30]);   // delayed
                    Assert.Equal(Color.Black, la[10 * 64 + 50]);   // dead
                }
            });
        }

        static Color[] RenderToTarget(GraphicsDevice gd, System.Action lDraw)
        {
            using (var lTarget = new RenderTarget2D(gd, 64, 32))
            {
                gd.SetRenderTarget(lTarget);
                gd.Clear(Color.Black);
                lDraw();
                // The target is unset before GetData reads it back.
                gd.SetRenderTarget(null);
                var la = new Color[64 * 32];
                lTarget.GetData(la);
                return la;
            }
        }

        [Fact]
        public void ResetFreesEveryParticle()
        {
            GraphicsThread.Run(gd =>
            {
                var ps = new PG2DParticleSystem();
                ps.Init(16f / 9f, null, new SpriteBatch(gd), 2);
                ps.AddDirectionalExpandingParticle(Vector2.Zero, Vector2.Zero, WhiteTexture(gd), false, false, 1, 10, Vector4.One, 0, 1, 0);
                ps.AddDirectionalExpandingParticle(Vector2.Zero, Vector2.Zero, WhiteTexture(gd), false, false, 1, 10, Vector4.One, 0, 1, 0);

                ps.reset();

                Assert.Equal(0, ps.getNumUsedParticles());
                Assert.DoesNotContain(ps.maParticle, p => p.mbActive);
            });
        }

        [Fact]
        public void ParticleCulledByRenderIsFreedOnlyOnce()
        {
            GraphicsThread.Run(gd =>
            {
                var ps = new PG2DParticleSystem();
                ps.Init(16f / 9f, null, new SpriteBatch(gd), 2);
                // At x 5000 the particle is far outside the 64 by 32 view, so Render culls and
                // frees it.
                ps.AddDirectionalExpandingParticle(new Vector2(5000, 0), Vector2.Zero, WhiteTexture(gd), false, false, 1, 10, Vector4.One, 0, 1, 0);
                ps.Update(0.1f, Vector2.Zero);
                ps.Render(SpriteBlendMode.Additive, SpriteSortMode.Deferred);
                ps.Update(0.1f, Vector2.Zero);

                // The next Update must not free it again; a second free would push the count below
                // zero.
                Assert.Equal(0, ps.getNumUsedParticles());
                int a = ps.AddDirectionalExpandingParticle(Vector2.Zero, Vector2.Zero, WhiteTexture(gd), false, false, 1, 10, Vector4.One, 0, 1, 0);
                int b = ps.AddDirectionalExpandingParticle(Vector2.Zero, Vector2.Zero, WhiteTexture(gd), false, false, 1, 10, Vector4.One, 0, 1, 0);
                // Distinct slots show the freed slot was not handed out twice.
                Assert.NotEqual(a, b);
            });
        }

        [Fact]
        public void ParticleThatShrinksAwayFreesItsSlotBeforeItsLifeEnds()
        {
            GraphicsThread.Run(gd =>
            {
                var ps = new PG2DParticleSystem();
                ps.Init(16f / 9f, null, new SpriteBatch(gd), 2);
                // 002's hell glow: scale 2 shrinking at 8 a second, 10 s life
                ps.AddDirectionalExpandingParticle(new Vector2(100, 830), new Vector2(0, -130), WhiteTexture(gd), false, false, 2, 10, Vector4.One, -10, 9999, -8);

                // Scale 2 - 8 * 0.2 = 0.4 is still above zero, so the particle lives.
                ps.Update(0.2f, Vector2.Zero);
                Assert.Equal(1, ps.getNumUsedParticles());
                ps.Update(0.2f, Vector2.Zero);
                ps.Update(0.2f, Vector2.Zero);
                // By 0.6 s the scale has fallen below zero, long before the 10 s life ends.
                Assert.Equal(0, ps.getNumUsedParticles());
            });
        }

        [Fact]
        public void FullPoolReusesSlotZeroAndStillFreesEachSlotOnce()
        {
            GraphicsThread.Run(gd =>
            {
                var ps = new PG2DParticleSystem();
                ps.Init(16f / 9f, null, new SpriteBatch(gd), 2);
                for (int i = 0; i < 2; i++)
                {
                    ps.AddDirectionalExpandingParticle(Vector2.Zero, Vector2.Zero, WhiteTexture(gd), false, false, 1, 1, Vector4.One, 0, 1, 0);
                }
                // With both slots taken, a new particle overwrites slot 0.
                Assert.Equal(0, ps.AddDirectionalExpandingParticle(Vector2.Zero, Vector2.Zero, WhiteTexture(gd), false, false, 1, 1, Vector4.One, 0, 1, 0));

                ps.Update(2.0f, Vector2.Zero);

                // Both 1 s lives end in the 2 s step; the count reaching 0 shows the overwritten
                // slot was counted once.
                Assert.Equal(0, ps.getNumUsedParticles());
            });
        }
    }
}
