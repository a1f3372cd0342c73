using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace ObmeVia.Tests
{
    /// <summary>
    /// Small map textures in the colours Maze.Load reads, written as rows of the placeholder
    /// maps' letters, and a world of one maze and one ball stepped on the test thread.
    /// </summary>
    static class Maps
    {
        static readonly Dictionary<char, Color> colours = new Dictionary<char, Color>
        {
            { '#', new Color(0, 0, 0, 255) }, { '^', new Color(0, 0, 0, 0) }, { '.', Color.White },
            { 'S', new Color(255, 0, 0, 255) }, { 'F', new Color(0, 255, 0, 255) }, { 'C', new Color(255, 0, 255, 255) },
            { 'I', new Color(0, 0, 255, 255) }, { 'Y', new Color(255, 255, 0, 255) },
            { 'H', new Color(255, 100, 0, 255) }, { 'L', new Color(255, 110, 0, 255) }, { 'T', new Color(255, 140, 0, 255) },
            { '1', new Color(0, 100, 101, 255) }, { 'a', new Color(0, 101, 100, 255) },
        };

        public static Maze.MazeLayout Layout(params string[] rows)
        {
            Texture2D texture = new Texture2D(GameRun.Game.GraphicsDevice, rows[0].Length, rows.Length);
            Color[] texels = new Color[rows[0].Length * rows.Length];
            for (int y = 0; y < rows.Length; y++)
                for (int x = 0; x < rows[0].Length; x++)
                    texels[y * rows[0].Length + x] = colours[rows[y][x]];
            texture.SetData(texels);

            Maze.MazeLayout layout = new Maze.MazeLayout();
            layout.baseLayout = texture;
            return layout;
        }

        /// <summary>
        /// The centre of tile (x, y).
        /// </summary>
        public static Vector2 Tile(int x, int y) => new Vector2(x * 36 + 18, y * 36 + 18);
    }

    /// <summary>
    /// A maze and a ball of radius 17 in one simulator, as Scene builds them, stepped in 1/60 s
    /// updates like PhysicsProcessor does.
    /// </summary>
    class World
    {
        public readonly PhysicsSimulator Simulator = new PhysicsSimulator(new Vector2(0, 400));
        public readonly Maze Maze;
        public readonly Ball Ball;

        public World(params string[] rows)
        {
            Maze = new Maze(Simulator);
            Ball = new Ball(Simulator, 17);
            Maze.Load(Maps.Layout(rows), Simulator);
            Simulator.Update(0);
        }

        public void Run(float seconds, Vector2 gravity)
        {
            for (float t = 0; t < seconds; t += 1 / 60f)
            {
                Simulator.Gravity = gravity;
                Simulator.Update(1 / 60f);
                GameTime gameTime = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(1000 / 60.0));
                Maze.Think(gameTime);
                Ball.Think(gameTime);
            }
        }

        public void Run(float seconds) => Run(seconds, new Vector2(0, 400));
    }
}
