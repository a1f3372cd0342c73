using System;
using Microsoft.Xna.Framework;

namespace ObmeVia.Tests
{
    /// <summary>
    /// The contact rules the play rests on, through Maze's own walls, sensors and gates.
    /// </summary>
    public class PhysicsTests
    {
        [Fact]
        public void BallRollsAlongATiltedFloor()
        {
            World world = new World("########", "#......#", "#......#", "########");
            world.Ball.Position = Maps.Tile(1, 2);
            world.Run(0.5f);

            // The maze turned by 0.3 rad: gravity points down and to the right.
            world.Run(2f, new Vector2((float)Math.Sin(0.3), (float)Math.Cos(0.3)) * 400);

            Assert.True(world.Ball.Position.X > Maps.Tile(3, 2).X, world.Ball.Position.ToString());
            Assert.InRange(world.Ball.Position.Y, 3 * 36 - 17 - 1, 3 * 36 - 17 + 0.5f);
            // Turned clockwise by the floor, as a ball rolling to the right does on screen.
            Assert.True(world.Ball.Rotation > 1, world.Ball.Rotation.ToString());
        }

        [Fact]
        public void CornerTriangleActsAsASlope()
        {
            // The ^ under the ball has walls left and down: a slope falling to the right.
            World world = new World("#####", "#...#", "#^..#", "#####");
            world.Ball.Position = Maps.Tile(1, 1);
            world.Run(1.5f);

            Assert.True(world.Ball.Position.X > Maps.Tile(2, 2).X);
        }

        [Fact]
        public void SwitchOpensItsGateWhichStopsBlockingOnceSlidOpen()
        {
            World world = new World("###", "#.#", "#a#", "#.#", "#1#", "#.#", "#.#", "###");
            world.Ball.Position = Maps.Tile(1, 1);
            // The ball falls through the switch onto the gate, which is still sliding open.
            world.Run(0.7f);
            Assert.True(world.Ball.Position.Y < Maps.Tile(1, 4).Y - 17, world.Ball.Position.ToString());

            world.Run(1.5f);
            Assert.True(world.Ball.Position.Y > Maps.Tile(1, 5).Y, world.Ball.Position.ToString());
        }

        [Fact]
        public void FireWallPushesTheBallAwayInFlames()
        {
            World world = new World("#####", "#...#", "#...#", "#YYY#", "#####");
            world.Ball.Position = Maps.Tile(2, 2) + new Vector2(0, 1);
            world.Simulator.Update(1 / 60f);
            world.Ball.Think(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));

            Assert.True(world.Ball.LightUp);
            Assert.True(world.Ball.Velocity.Y < -200, world.Ball.Velocity.ToString());
        }

        [Fact]
        public void OfTwoPowerupsTouchedTogetherOneIsTakenAndTheOtherStays()
        {
            GameRun.Game.Inventory = null;
            try
            {
                World world = new World("#####", "#...#", "#HL.#", "#####");
                world.Ball.Position = new Vector2(2 * 36, 2 * 36 + 18);
                world.Run(1.5f);

                Assert.Equal("HighGravity", GameRun.Game.Inventory.GetType().Name);
                Powerup other = GameRun.Get<System.Collections.Generic.List<Powerup>>(world.Maze, "powerupList")[1];
                Assert.NotNull(GameRun.Get<object>(other, "physicsGeometry"));
            }
            finally
            {
                GameRun.Game.Inventory = null;
            }
        }

        [Fact]
        public void MaxScaleShortensALongerVectorToTheScale()
        {
            Vector2 value = new Vector2(0, 10 / 0.9f);
            global::ObmeVia.Physics.Vector2Ex.MaxScale(ref value, 10);
            Assert.Equal(10, value.Length(), 3);
        }

        [Fact]
        public void IceWallFreezesTheBallForTwoSeconds()
        {
            World world = new World("######", "#....#", "#I...#", "######");
            world.Ball.Position = Maps.Tile(2, 1);
            world.Run(0.3f, new Vector2(-400, 400));
            Vector2 frozen = world.Ball.Position;
            Assert.InRange(world.Ball.FreezeTime, 1500, 2000);

            // Gravity to the right: the frozen ball stays, the thawed one rolls away.
            world.Run(1.4f, new Vector2(400, 0));
            Assert.Equal(frozen, world.Ball.Position);
            world.Run(1.5f, new Vector2(400, 0));
            Assert.True(world.Ball.Position.X > frozen.X + 36);
        }
    }
}
