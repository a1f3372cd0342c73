using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;

namespace ObmeVia
{
    /// <summary>
    /// A maze.  Loads layout from a texture file.
    /// </summary>
    public class Maze
    {
        /// <summary>
        /// The running game.
        /// </summary>
        private static ObmeVia Game { get { return ObmeVia.Game; } }

        /// <summary>
        /// The atributes of the maze being delivered, such as dimensions and the map layout.
        /// </summary>
        public struct MazeLayout
        {
            // all map related values are denoted in tiles.  A tile contatins 36 pixels both horizontally and vertically.
            public Texture2D baseLayout; // the layout of the map, wheher is empty cells o walls.
        }

        /// <summary>
        /// The underlying physics body.  All wall fixtures are attached to this body.
        /// </summary>
        private Body physicsBody = null;

        Vector2[] finishPosList;

        /// <summary>
        /// Return the array of finish positions
        /// </summary>
        public Vector2[] FinishPosList
        {
            get { return finishPosList; }
        }

        /// <summary>
        /// The collection of all instances of walls available in the map.
        /// </summary>
        private List<Wall> wallList = new List<Wall>();
        /// <summary>
        /// The collection of all ice wall isntances available in the map.
        /// </summary>
        private List<IceWall> iceWallList = new List<IceWall>();
        /// <summary>
        /// The collection of all fire wall instances available in the map.
        /// </summary>
        private List<FireWall> fireWallList = new List<FireWall>();
        /// <summary>
        /// The collection of all finish instances available in the map.
        /// </summary>
        private List<Finish> finishList = new List<Finish>();
        /// <summary>
        /// The collection of all checkpoint instances available in the map.
        /// </summary>
        private List<Checkpoint> checkpointList = new List<Checkpoint>();
        /// <summary>
        /// The collection of all gate instances available in the map.
        /// </summary>
        private List<Gate> gateList = new List<Gate>();
        /// <summary>
        /// The collection of all switch instances available in the map.
        /// </summary>
        private List<Switch> switchList = new List<Switch>();
        /// <summary>
        /// The collection of all wall effects available in the map.
        /// </summary>
        private List<WallEffect> effectList = new List<WallEffect>();

        private List<Powerup> powerupList = new List<Powerup>();

        /// <summary>
        /// Initializes a new instance of the Maze class.
        /// </summary>
        /// <param name="physicsSimulator">The physics simulator in which the maze will exist.</param>
        public Maze(PhysicsSimulator physicsSimulator)
        {
        }

        /// <summary>
        /// Checks whether the texel at the given position describes a wall.
        /// </summary>
        /// <param name="texels">The texels of the layout texture.</param>
        /// <param name="x">The horizontal tile position.</param>
        /// <param name="y">The vertical tile position.</param>
        /// <param name="width">The width of the layout texture.</param>
        public bool IsWall(Color[] texels, int x, int y, int width)
        {
            int index = y * width + x;

            Color c = texels[index];
            // A texel counts as wall when it is partly transparent or pure black; Load repeats
            // this same test inline for each neighbour, so any change here must be made there too.
            // No bounds check is done: x and y must lie inside the texture, or the index runs past
            // the array or wraps to the next row.
            return (c.A < 255) || (c.R == 0 && c.G == 0 && c.B == 0);
        }

        /// <summary>
        /// Load the maze described in the specified layout, and add it to the indicated physics simulation.
        /// </summary>
        /// <param name="mazeLayout">The layout that describes the maze.</param>
        /// <param name="physicsSimulator">The physics simulation to which the maze will be added.</param>
        public void Load(MazeLayout mazeLayout, PhysicsSimulator physicsSimulator)
        {
            // One static body spans the whole map (for example a 20 by 15 tile layout gives 20 and
            // 15 times tileTextureSize); every wall, finish, checkpoint, gate, switch and power-up
            // geom is attached to it.
            physicsBody = BodyFactory.Instance.CreateRectangleBody(
                physicsSimulator, mazeLayout.baseLayout.Width * GameConfig.tileTextureSize,
                mazeLayout.baseLayout.Height * GameConfig.tileTextureSize, 1f);
            physicsBody.IsStatic = true;

            // GetData needs an array exactly Width * Height long; texels are in row order, so
            // index i maps to x = i % Width and y = i / Width.
            Color[] texels = new Color[mazeLayout.baseLayout.Width * mazeLayout.baseLayout.Height];
            mazeLayout.baseLayout.GetData<Color>(texels);

            // Capacities are set to the tile count, the most each list could ever hold, so adding
            // never reallocates during the scan.
            wallList.Capacity = texels.Length;
            iceWallList.Capacity = texels.Length;
            fireWallList.Capacity = texels.Length;
            finishList.Capacity = texels.Length;
            effectList.Capacity = texels.Length;

            // Holds only solid, ice and fire walls, in scan order; corner triangles are left out
            // so PostProcessWall never merges them into straight runs.
            List<Wall> tempWalls = new List<Wall>();

            // Set up wall and floor tiles
            for (int i = 0; i < texels.Length; i++)
            {
                int x = i % mazeLayout.baseLayout.Width;
                int y = i / mazeLayout.baseLayout.Width;

                Color color = texels[i];
                // A partly transparent texel is a corner fill. It only becomes a triangle piece
                // when two adjacent sides touch walls; otherwise nothing is placed.
                if (color.A < 255) // Wall
                {
                    // Check left
                    bool isWallLeft = false;
                    bool isWallUp = false;
                    bool isWallRight = false;
                    bool isWallDown = false;
                    // Neighbours beyond the map edge count as open here, while the solid-wall
                    // branch below treats them as walls.
                    if (x > 0)
                    {
                        Color leftColor = texels[i - 1];
                        if (leftColor.A < 255 || (leftColor.R == 0 && leftColor.G == 0 && leftColor.B == 0))
                        {
                            isWallLeft = true;
                        }
                    }

                    if (y > 0)
                    {
                        Color upColor = texels[i - mazeLayout.baseLayout.Width];
                        if (upColor.A < 255 || (upColor.R == 0 && upColor.G == 0 && upColor.B == 0))
                        {
                            isWallUp = true;
                        }
                    }

                    if (x < mazeLayout.baseLayout.Width - 1)
                    {
                        Color rightColor = texels[i + 1];
                        if (rightColor.A < 255 || (rightColor.R == 0 && rightColor.G == 0 && rightColor.B == 0))
                        {
                            isWallRight = true;
                        }
                    }

                    if (y < mazeLayout.baseLayout.Height - 1)
                    {
                        Color downColor = texels[i + mazeLayout.baseLayout.Width];
                        if (downColor.A < 255 || (downColor.R == 0 && downColor.G == 0 && downColor.B == 0))
                        {
                            isWallDown = true;
                        }
                    }

                    Texture2D cornerTexture = null;
                    int triangleIndex = -1;
                    // The pairs are tested in a fixed order and the first match wins, so a tile
                    // with walls on three or four sides always takes the lowest matching triangle
                    // index.
                    if (isWallLeft && isWallDown)
                    {
                        triangleIndex = 0;
                        // The diagonal lies inside the map because both of its orthogonal
                        // neighbours passed their bounds checks. A corner texture is added only
                        // when that diagonal is open, so the notch is drawn.
                        if (!IsWall(texels, x - 1, y + 1, mazeLayout.baseLayout.Width))
                        {
                            cornerTexture = Game.GetCornerTexture(false, false, false, true);
                        }
                    }
                    else if (isWallUp && isWallLeft)
                    {
                        triangleIndex = 1;
                        if (!IsWall(texels, x - 1, y - 1, mazeLayout.baseLayout.Width))
                        {
                            cornerTexture = Game.GetCornerTexture(true, false, false, false);
                        }
                    }
                    else if (isWallRight && isWallUp)
                    {
                        triangleIndex = 2;
                        if (!IsWall(texels, x + 1, y - 1, mazeLayout.baseLayout.Width))
                        {
                            cornerTexture = Game.GetCornerTexture(false, true, false, false);
                        }
                    }
                    else if (isWallRight)
                    {
                        if (isWallDown)
                        {
                            triangleIndex = 3;
                            if (!IsWall(texels, x + 1, y + 1, mazeLayout.baseLayout.Width))
                            {
                                cornerTexture = Game.GetCornerTexture(false, false, true, false);
                            }
                        }
                    }

                    // The index picks one of Game.TriangleTexture's four entries and is passed on
                    // to Wall.
                    if (triangleIndex > -1)
                    {
                        Wall w = new Wall(
                            x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize,
                            Game.TriangleTexture[triangleIndex], cornerTexture, triangleIndex);
                        wallList.Add(w);
                    }
                }
                else if (color.R == 0 && color.G == 0 && color.B == 0) // Actual wall (black)
                {
                    // Flags start true and are set false when the neighbour is a wall, so true
                    // means an exposed side that needs an edge drawn; map edges keep true.
                    bool hasWallLeft = true;
                    bool hasWallUp = true;
                    bool hasWallRight = true;
                    bool hasWallDown = true;
                    if (x > 0)
                    {
                        Color leftColor = texels[i - 1];
                        if (leftColor.A < 255 || (leftColor.R == 0 && leftColor.G == 0 && leftColor.B == 0))
                        {
                            hasWallLeft = false;
                        }
                    }

                    if (y > 0)
                    {
                        Color upColor = texels[i - mazeLayout.baseLayout.Width];
                        if (upColor.A < 255 || (upColor.R == 0 && upColor.G == 0 && upColor.B == 0))
                        {
                            hasWallUp = false;
                        }
                    }

                    if (x < mazeLayout.baseLayout.Width - 1)
                    {
                        Color rightColor = texels[i + 1];
                        if (rightColor.A < 255 || (rightColor.R == 0 && rightColor.G == 0 && rightColor.B == 0))
                        {
                            hasWallRight = false;
                        }
                    }

                    if (y < mazeLayout.baseLayout.Height - 1)
                    {
                        Color downColor = texels[i + mazeLayout.baseLayout.Width];
                        if (downColor.A < 255 || (downColor.R == 0 && downColor.G == 0 && downColor.B == 0))
                        {
                            hasWallDown = false;
                        }
                    }

                    // Diagonals use the same inverted meaning, true meaning no wall at that
                    // diagonal, and this picks the corner texture.
                    bool hasWallUpLeft = true;
                    bool hasWallUpRight = true;
                    bool hasWallDownRight = true;
                    bool hasWallDownLeft = true;
                    if (x > 0 && y > 0)
                    {
                        Color upLeftColor = texels[i - mazeLayout.baseLayout.Width - 1];
                        if (upLeftColor.A < 255 || (upLeftColor.R == 0 && upLeftColor.G == 0 && upLeftColor.B == 0))
                        {
                            hasWallUpLeft = false;
                        }
                    }

                    if (x < mazeLayout.baseLayout.Width - 1 && y > 0)
                    {
                        Color upRightColor = texels[i - mazeLayout.baseLayout.Width + 1];
                        if (upRightColor.A < 255 || (upRightColor.R == 0 && upRightColor.G == 0 && upRightColor.B == 0))
                        {
                            hasWallUpRight = false;
                        }
                    }

                    if (x < mazeLayout.baseLayout.Width - 1 && y < mazeLayout.baseLayout.Height - 1)
                    {
                        Color downRightColor = texels[i + mazeLayout.baseLayout.Width + 1];
                        if (downRightColor.A < 255 || (downRightColor.R == 0 && downRightColor.G == 0 && downRightColor.B == 0))
                        {
                            hasWallDownRight = false;
                        }
                    }

                    if (x > 0 && y < mazeLayout.baseLayout.Height - 1)
                    {
                        Color downLeftColor = texels[i + mazeLayout.baseLayout.Width - 1];
                        if (downLeftColor.A < 255 || (downLeftColor.R == 0 && downLeftColor.G == 0 && downLeftColor.B == 0))
                        {
                            hasWallDownLeft = false;
                        }
                    }

                    Wall w = new Wall(
                        x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize,
                        Game.GetWallTexture(hasWallLeft, hasWallUp, hasWallRight, hasWallDown),
                        Game.GetCornerTexture(hasWallUpLeft, hasWallUpRight, hasWallDownRight, hasWallDownLeft),
                        -1);
                    wallList.Add(w);
                    // Only solid, ice and fire walls go into tempWalls; triangle pieces get
                    // single-tile physics after post-processing.
                    tempWalls.Add(w);
                }
                else if (color.R == 0 && color.G == 0 && color.B == 255) // Ice wall (blue)
                {
                    // Ice and fire walls take the plain edgeless wall texture and are kept out of
                    // wallList, so they are drawn by their own passes in Draw.
                    IceWall iw = new IceWall(x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize, Game.GetWallTexture(false, false, false, false), null);
                    iceWallList.Add(iw);

                    WallEffect we = new WallEffect(WallEffect.Type.Ice, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize);
                    effectList.Add(we);

                    tempWalls.Add(iw);

                }
                else if (color.R == 255 && color.G == 255 && color.B == 0) // Fire wall (yellow)
                {
                    FireWall fw = new FireWall(x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize, Game.GetWallTexture(false, false, false, false), null);
                    fireWallList.Add(fw);

                    WallEffect we = new WallEffect(WallEffect.Type.Fire, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize);
                    effectList.Add(we);

                    tempWalls.Add(fw);
                }
                else if (color.G == 255 && color.R == 0 && color.B == 0) // Finish
                {
                    finishList.Add(new Finish(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (color.G == 0 && color.R == 255 && color.B == 255) // Checkpoint
                {
                    checkpointList.Add(new Checkpoint(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (color.G == 100 && color.R == 255 && color.B == 0) // High gravity powerup
                {
                    powerupList.Add(new HighGravity(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (color.G == 110 && color.R == 255 && color.B == 0) // Low gravity powerup
                {
                    powerupList.Add(new LowGravity(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (color.G == 140 && color.R == 255 && color.B == 0) // Teleport powerup
                {
                    powerupList.Add(new Teleport(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (Game.NetworkController.IsActive &&  color.G == 120 && color.R == 255 && color.B == 0) // Multiplayer only - Rotate map powerup
                {
                    powerupList.Add(new RotateMap(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (Game.NetworkController.IsActive && color.G == 130 && color.R == 255 && color.B == 0) // Multiplayer only - Reverse map powerup
                {
                    powerupList.Add(new Reflect(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (Game.NetworkController.IsActive &&  color.G == 150 && color.R == 255 && color.B == 0) // Multiplayer only - Reset map powerup
                {
                    powerupList.Add(new RestartLevel(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (Game.NetworkController.IsActive && color.G == 160 && color.R == 255 && color.B == 0) // Multiplayer only - ForceGravity Powerup
                {
                    powerupList.Add(new ForceGravity(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize));
                }
                else if (color.G == 100 && color.R == 0 && color.B > 100) // Gate (green), with ID offset by 100 (RGB: 0, 100, X + 100, where X is the unique gate ID)
                {
                    // Reads the texel to the right with no bounds check, so a gate in the last
                    // column reads the next row's first texel or, at the final texel, goes past
                    // the array.
                    bool isHorizontal = texels[i + 1] == Color.Black;
                    // Gate ID is blue minus 100, so blue 103 gives ID 3; ConnectSwitches pairs it
                    // with the switch of green 103.
                    gateList.Add(new Gate(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize, isHorizontal, color.B - 100));
                }
                else if (color.G > 100 && color.R == 0 && color.B == 100) // Button  (RGB: 0, X + 100, 100, Where X is the ID of the corresponding gate
                {
                    // Switch ID is green minus 100, matched against the gate ID in
                    // ConnectSwitches.
                    switchList.Add(new Switch(physicsSimulator, physicsBody, x * GameConfig.tileTextureSize, y * GameConfig.tileTextureSize, color.G - 100));
                }
            }

            // Now, post process the walls to build a series of continuous physics elements - much more efficient than individual wall coponents
            PostProcessWall(physicsSimulator, tempWalls);

            // Finally, sort out all of the switch/gate interactions
            ConnectSwitches();

            // Give physics to all walls that lack it
            foreach (Wall w in wallList)
            {
                if (!w.HasPhysics())
                {
                    w.SetPhysics(physicsSimulator, physicsBody, GameConfig.tileTextureSize, GameConfig.tileTextureSize);
                }
            }

            // A copy of the positions taken once at load; later changes to finishList are not
            // reflected here.
            finishPosList = new Vector2[finishList.Count];
            
            for(int i = 0; i < finishList.Count; i++)
            {
                finishPosList[i] = finishList[i].Position;
            }
        }


        /// <summary>
        /// Builds geoms out of assembled rows of walls, combining several wall components into a single physics object.
        /// </summary>
        private void PostProcessWall(PhysicsSimulator physicsSimulator, List<Wall> walls)
        {
            // Now build out walls into continuous physics components
            List<Wall> wallSegment = new List<Wall>();

            // do horisontal parts first
            foreach (Wall w in walls)
            {
                // Extends the run while the tile is on the same row as the run start and exactly
                // one tile right of the last member. Scan order is row by row, which makes
                // neighbours adjacent in the list.
                if (wallSegment.Count < 1 || (wallSegment[0].Position.Y == w.Position.Y &&
                    (w.Position.X - wallSegment[wallSegment.Count - 1].Position.X) == GameConfig.tileTextureSize))
                {
                    // only continue if it is of the same type
                    if (wallSegment.Count < 1 || (wallSegment[0].GetType() == w.GetType()))
                    {
                        wallSegment.Add(w);
                        continue;
                    }
                }
                // Flushes the current run and starts a new one with this tile. Single-tile runs
                // are cleared unbuilt and left for the vertical pass.
                BuildHorisontalWall(physicsSimulator, ref wallSegment);
                wallSegment.Add(w);
            }
            BuildHorisontalWall(physicsSimulator, ref wallSegment);

            // and finally anything that's left
            for (int i = 0; i < walls.Count; i++)
            {
                Wall topWall = walls[i];
                if (!topWall.HasPhysics())
                {
                    wallSegment.Add(topWall);
                    for (int j = i + 1; j < walls.Count; j++)
                    {
                        Wall nextWall = walls[j];
                        if (!nextWall.HasPhysics())
                        {
                            // Scan order is row by row, so tiles in other columns appear between
                            // vertical neighbours and are simply skipped.
                            if (nextWall.Position.Y == wallSegment[wallSegment.Count - 1].Position.Y + GameConfig.tileTextureSize && nextWall.Position.X == topWall.Position.X && topWall.GetType() == nextWall.GetType())
                            {
                                wallSegment.Add(nextWall);
                            }
                            else if (nextWall.Position.Y > wallSegment[wallSegment.Count - 1].Position.Y + GameConfig.tileTextureSize)
                            {
                                BuildVerticalWall(physicsSimulator, ref wallSegment);
                                break;
                            }
                        }
                    }
                    // BuildVerticalWall clears the list, so after the break this call does
                    // nothing; otherwise it builds a run that reached the end of the list. A lone
                    // tile becomes a one-tile geom.
                    BuildVerticalWall(physicsSimulator, ref wallSegment);
                }
            }
            BuildVerticalWall(physicsSimulator, ref wallSegment);

        }

        /// <summary>
        /// Build a horisontal wall segment out of the provided wall fragmnets.  Segments of fewer than two fragments are
        /// discarded without being built.
        /// </summary>
        /// <param name="physicsSimulator">The physics simulator in which the wall is being built.</param>
        /// <param name="wallSegment">The wall segment being built.</param>
        private void BuildHorisontalWall(PhysicsSimulator physicsSimulator, ref List<Wall> wallSegment)
        {
            // A one-tile run is dropped here so the vertical pass can still merge that tile into a
            // column.
            if (wallSegment.Count < 2)
            {
                wallSegment.Clear();
            }
            else
            {
                // The first fragment makes one geom the width of the whole run, for example 4
                // tiles give 4 * tileTextureSize by 1 tile; every fragment then shares that geom.
                Geom wallGeom = wallSegment[0].SetPhysics(physicsSimulator, physicsBody, wallSegment.Count * GameConfig.tileTextureSize, GameConfig.tileTextureSize);
                foreach (Wall w in wallSegment)
                {
                    w.SetPhysics(wallGeom);
                }
                wallSegment.Clear();
            }
        }

        /// <summary>
        /// Build a vertical wall segment out of the provided wall fragmnets.
        /// </summary>
        /// <param name="physicsSimulator">The physics simulator in which the wall is being built.</param>
        /// <param name="wallSegment">The wall segment being built.</param>
        private void BuildVerticalWall(PhysicsSimulator physicsSimulator, ref List<Wall> wallSegment)
        {
            // Unlike the horizontal case, even one tile is built, so every wall reaching this pass
            // gets physics.
            if (wallSegment.Count == 0)
            {
                return;
            }

            Geom wallGeom = wallSegment[0].SetPhysics(physicsSimulator, physicsBody, GameConfig.tileTextureSize, wallSegment.Count * GameConfig.tileTextureSize);
            foreach (Wall w in wallSegment)
            {
                w.SetPhysics(wallGeom);
            }
            wallSegment.Clear();
        }

        /// <summary>
        /// Draw the maze and all of its elements, using the given scene transform.
        /// </summary>
        /// <param name="gameTime">The current game time.</param>
        public void Draw(GraphicsDevice graphicsDevice, Matrix sceneTransform, GameTime gameTime)
        {
            // Several separate batches set the layer order: gates first, then walls and items,
            // then corners on top, then power-ups. Texture sort mode only orders sprites inside
            // one batch.
            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            foreach (Gate g in gateList)
            {
                g.Draw(graphicsDevice);
            }

            Game.SpriteBatch.End();

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            foreach (Wall w in wallList)
            {
                w.Draw(graphicsDevice);
            }
            foreach (Finish f in finishList)
            {
                f.Draw(graphicsDevice);
            }
            foreach (Checkpoint c in checkpointList)
            {
                c.Draw(graphicsDevice);
            }
            foreach (Switch s in switchList)
            {
                s.Draw(graphicsDevice);
            }

            Game.SpriteBatch.End();

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);
            foreach (Wall w in wallList)
            {
                w.DrawCorners(graphicsDevice);
            }
            Game.SpriteBatch.End();

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);
            foreach (Powerup p in powerupList)
            {
                p.Draw(gameTime, false);
            }
            Game.SpriteBatch.End();
            // The ice walls use a custom effect outside SpriteBatch; it needs the back buffer size
            // and the scene transform to place its output.
            PresentationParameters pp = Game.GraphicsDevice.PresentationParameters;

            // Draw ice / fire walls
            Effect wallEffect = Game.WallEffect;
            wallEffect.CurrentTechnique = wallEffect.Techniques["IceWall"];

            wallEffect.Parameters["ScreenSize"].SetValue(new Vector2(pp.BackBufferWidth, pp.BackBufferHeight));
            // Half a tile, for example 18 when tileTextureSize is 36.
            wallEffect.Parameters["WallOffset"].SetValue(new Vector2(GameConfig.tileTextureSize / 2, GameConfig.tileTextureSize / 2));

            wallEffect.Parameters["IceNoise"].SetValue(Game.IceNoise);
            wallEffect.Parameters["IceMask"].SetValue(Game.IceMask);

            wallEffect.Parameters["SceneTransform"].SetValue(sceneTransform);

            wallEffect.Begin();

            foreach (EffectPass pass in wallEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                foreach (IceWall iw in iceWallList)
                {
                    iw.Draw(graphicsDevice, sceneTransform);
                }
                pass.End();
            }

            wallEffect.End();

            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            foreach (FireWall fw in fireWallList)
            {
                fw.Draw(graphicsDevice);
            }

            Game.SpriteBatch.End();

            // Draw wall lighting effects
            Game.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            // Each effect draws twice, first alpha-blended and then additively in its own batch,
            // because a batch's blend mode is fixed at Begin.
            foreach (WallEffect w in effectList)
            {
                w.Draw(SpriteBlendMode.AlphaBlend);
            }

            Game.SpriteBatch.End();

            Game.SpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Texture, SaveStateMode.None, sceneTransform);

            foreach (WallEffect w in effectList)
            {
                w.Draw(SpriteBlendMode.Additive);
            }

            Game.SpriteBatch.End();
        }

        /// <summary>
        /// Allow the maze to cheerfully consume CPU cycles for CPU-based procedural animations.
        /// </summary>
        public void Think(GameTime gameTime)
        {
            // update the maze effects
            foreach (WallEffect w in effectList)
            {
                w.Think(gameTime);
            }

            foreach (Gate g in gateList)
            {
                g.Think(gameTime);
            }

            foreach (Powerup p in powerupList)
            {
                p.Think(gameTime);
            }
        }

        /// <summary>
        /// Links all gate and switch elements so that events will properly control the gates.
        /// </summary>
        private void ConnectSwitches()
        {
            // Each switch links to the first gate with its ID; a switch with no matching gate
            // keeps no controlled gate, and several switches may share one gate.
            foreach (Switch sw in switchList)
            {
                foreach (Gate g in gateList)
                {
                    if (g.ID == sw.ID)
                    {
                        sw.ControlledGate = g;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether no wall, ice wall or fire wall occupies the given position.
        /// </summary>
        public bool IsMapPositionEmpty(ref Vector2 position)
        {
            foreach (Wall w in wallList)
            {
                if (w.Position == position)
                {
                    return false;
                }
            }

            foreach (IceWall w in iceWallList)
            {
                if (w.Position == position)
                {
                    return false;
                }
            }

            foreach (FireWall w in fireWallList)
            {
                if (w.Position == position)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
