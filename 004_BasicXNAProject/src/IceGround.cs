/*
 * Draws an ice floor and a layered backdrop behind it, using XNA effects with the Begin/End pass
 * pattern, from vertex arrays that are built once. The constructor calls GenerateLevelVerts to
 * fill every array, then creates one vertex declaration that all draws share, plus a public
 * 1280x720 render target and texture. Render draws the floor with the ice effect and then calls
 * RenderBackDrop, which draws three more quads with alpha blending. In both methods the texture is
 * chosen from GameState.mLastSortMode at draw time. Time added by either Update overload drives
 * the rotating backdrop layer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BasicXNAProject
{
    /// <summary>
    /// Reaches the graphics device, effects, textures, camera matrices and blur output through the
    /// owning Game1; it owns only its vertex arrays, declaration, render target, texture and time
    /// counters.
    /// </summary>
    public class IceGround
    {
        /// <summary>
        /// Created once at a fixed 1280x720 in the display mode's format, with a 24-bit depth and
        /// 8-bit stencil buffer; this class never draws into it again.
        /// </summary>
        public RenderTarget2D mRenderTarget;
        /// <summary>
        /// Same fixed size as the render target but with mipmaps; this class does not write or read
        /// it after creating it.
        /// </summary>
        public Texture2D mRenderTargetTex;
        /// <summary>
        /// Six vertices, two triangles with no index buffer, forming the flat floor quad at y = 0.
        /// </summary>
        private VertexPositionTexture[] levelVertices;
        /// <summary>
        /// Sloped and flat border strips around the floor, each built from two triangles.
        /// </summary>
        private VertexPositionTexture[] edgeVertices;
        /// <summary>
        /// The three quads that RenderBackDrop draws, in the order farbackVerts, farback1,
        /// logoVerts, each with a different effect or texture.
        /// </summary>
        private VertexPositionTexture[] farbackVerts;
        private VertexPositionTexture[] farback1;
        private VertexPositionTexture[] logoVerts;
        /// <summary>
        /// The cloud and mountain quads, built in GenerateLevelVerts with the same six-vertex
        /// layout.
        /// </summary>
        private VertexPositionTexture[] scrollyCloudVerts;
        private VertexPositionTexture[] DistantMountains;
        /// <summary>
        /// Shared by every draw in this class and set again before each DrawUserPrimitives call,
        /// because the device keeps whichever declaration was last assigned.
        /// </summary>
        VertexDeclaration mDeclaration;

        /// <summary>
        /// Counts only the calls to the parameterless Update.
        /// </summary>
        private int mnUpdates;
        /// <summary>
        /// Accumulated time, passed as xTime to the rotating backdrop effect.
        /// </summary>
        float mrTime;

        Game1 mGame;

        public IceGround(Game1 lGame)
        {
            mGame = lGame;
            mrTime = 0;

            // Must run before the first Render, which draws the arrays this method creates; doing
            // it here means any constructed instance can be drawn.
            GenerateLevelVerts();
            mnUpdates = 0;

            mDeclaration = new VertexDeclaration(VertexPositionTexture.VertexElements);
            mRenderTarget = new RenderTarget2D(mGame.GraphicsDevice, 1280, 720, false, mGame.GraphicsDevice.DisplayMode.Format, DepthFormat.Depth24Stencil8);
            mRenderTargetTex = new Texture2D(mGame.GraphicsDevice, 1280, 720, true, mGame.GraphicsDevice.DisplayMode.Format);
        }

        public void Render()
        {
            // Turns on depth writes so the floor leaves depth values behind, which the backdrop's
            // depth-tested draws are then checked against.
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            // Turns off culling so the quad draws whichever way its triangles wind and whichever
            // side the camera is on.
            mGame.mGraphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

            Matrix lWorld = Matrix.Identity;
            Effect lEffect = mGame.mRenderObjects.mIceEffect;

            lEffect.CurrentTechnique = lEffect.Techniques[0];

            lEffect.Parameters["xView"].SetValue(mGame.mRenderProperties.mView);
            lEffect.Parameters["xProjection"].SetValue(mGame.mRenderProperties.mProjection);
            lEffect.Parameters["xReflectionView"].SetValue(mGame.mRenderProperties.mReflectionView);
            // Picks the floor texture from the last sort mode: a value equal to 0 gives green, top
            // raters blue, low-to-high red, friends its own texture, and any other value the plain
            // floor texture.
            if (GameState.mLastSortMode == 0)
                lEffect.Parameters["xIceTexture"].SetValue(mGame.mRenderObjects.mFloorTexGreen);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortTopRaters)
                lEffect.Parameters["xIceTexture"].SetValue(mGame.mRenderObjects.mFloorTexBlue);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortLowToHigh)
                lEffect.Parameters["xIceTexture"].SetValue(mGame.mRenderObjects.mFloorTexRed);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortFriends)
                lEffect.Parameters["xIceTexture"].SetValue(mGame.mRenderObjects.mFloorTexFriends);
            else
                lEffect.Parameters["xIceTexture"].SetValue(mGame.mRenderObjects.mFloorTex);

            // Reads the blurred image from mBloomAndBlur when this runs, so that image must be
            // produced earlier in the frame.
            lEffect.Parameters["xReflectionMap"].SetValue(mGame.mBloomAndBlur.mBothBlur);
            lEffect.Parameters["xBumpMap"].SetValue(mGame.mRenderObjects.mNormalMap);
            lEffect.Parameters["xWaveLength"].SetValue(1.0f);
            // A constant 10 rather than mrTime, so this parameter holds the same value every
            // frame.
            lEffect.Parameters["xElapsedTime"].SetValue(10.0f);
            Vector4 lMaterialDiffuseColor = new Vector4(1.0f);
            lEffect.Parameters["vSpecularTightness"].SetValue(55f);
            float lLightHack = 6.0f;
            // An angle of 6 radians gives the unit vector (sin 6, 0, cos 6) ≈ (-0.279, 0, 0.960),
            // a light lying in the horizontal XZ plane.
            lEffect.Parameters["vecLightDir"].SetValue(new Vector4((float)Math.Sin(lLightHack), 0, (float)Math.Cos(lLightHack), 0.0f));
            // Camera position minus camera target, which points from the target back toward the
            // eye, with w set to 1.
            Vector4 lEyePt = new Vector4(mGame.mRenderProperties.mCurrCameraPos - mGame.mRenderProperties.mCurrCameraTarget, 1.0f);
            lEffect.Parameters["vecEye"].SetValue(lEyePt);

            lEffect.Parameters["vDiffuseColor"].SetValue(lMaterialDiffuseColor);
            lEffect.Parameters["vSpecularColor"].SetValue(new Vector4(1.0f, 0.85f, 0.15f, 1.0f));
            lEffect.Parameters["vAmbient"].SetValue(new Vector4(0.75f, 0.75f, 1f, 1f));
            lEffect.Parameters["xWorld"].SetValue(lWorld);
            // All parameters are set before Begin; with this pattern, a value changed inside a
            // pass needs CommitChanges before it takes effect.
            lEffect.Begin();

            foreach (EffectPass lPass in lEffect.CurrentTechnique.Passes)
            {
                lPass.Begin();
                mGame.GraphicsDevice.VertexDeclaration = mDeclaration;
                // A count of 2 triangles in a TriangleList consumes vertices 0 through 5, starting
                // at offset 0.
                mGame.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, levelVertices, 0, 2);

                lPass.End();
            }
            lEffect.End();
            // The backdrop is drawn after the floor and inherits the no-cull state and the depth
            // values the floor wrote.
            RenderBackDrop();
        }

        /// <summary>
        /// Adds a caller-supplied step to mrTime; unlike the parameterless overload, it leaves
        /// mnUpdates alone.
        /// </summary>
        public void Update(float lrStep)
        {
            mrTime += lrStep;
        }

        /// <summary>
        /// Draws three quads in order with standard alpha blending: a far layer with the textured
        /// effect, a second layer with the rotating effect driven by mrTime, and a logo that reuses
        /// the textured effect.
        /// </summary>
        public void RenderBackDrop()
        {
            mGame.mGraphics.GraphicsDevice.RenderState.CullMode = CullMode.None;

            Matrix lWorld = Matrix.Identity;
            // Blends source over destination by source alpha. These states stay set on the device
            // after this method returns, so later draws inherit alpha blending unless they reset
            // it.
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

            lWorld = Matrix.Identity;
            Effect lEffect = mGame.mRenderObjects.mEffectTexturedModel;
            lEffect.CurrentTechnique = lEffect.Techniques[0];
            lEffect.Parameters["xWorld"].SetValue(lWorld);
            lEffect.Parameters["xColor"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1f));
            lEffect.Parameters["xView"].SetValue(mGame.mRenderProperties.mView);
            lEffect.Parameters["xProjection"].SetValue(mGame.mRenderProperties.mProjection);
            // Backdrop mapping: alphabetical gives the base backdrop, top raters blue, low-to-high
            // red, friends its own texture, and any other value falls back to green.
            if (GameState.mLastSortMode == GameState.eSortMode.sortAlphabetically)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdropTex);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortTopRaters)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdropTexBlue);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortLowToHigh)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdropTexRed);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortFriends)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdropTexFriends);
            else
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdropTexGreen);

            lEffect.Begin();

            foreach (EffectPass lPass in lEffect.CurrentTechnique.Passes)
            {
                lPass.Begin();
                mGame.GraphicsDevice.VertexDeclaration = mDeclaration;
                mGame.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, farbackVerts, 0, 2);

                lPass.End();
            }
            lEffect.End();

            // Switches to the rotating effect, the only draw here that receives mrTime, so only
            // this layer changes with Update calls.
            lEffect = mGame.mRenderObjects.mEffectRotatingModel;
            lEffect.CurrentTechnique = lEffect.Techniques[0];
            lEffect.Parameters["xTime"].SetValue(mrTime);

            // lWorld is still the identity matrix, so the quad is drawn at the positions built in
            // GenerateLevelVerts.
            lEffect.Parameters["xWorld"].SetValue(lWorld);
            lEffect.Parameters["xColor"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            lEffect.Parameters["xView"].SetValue(mGame.mRenderProperties.mView);
            lEffect.Parameters["xProjection"].SetValue(mGame.mRenderProperties.mProjection);
            if (GameState.mLastSortMode == GameState.eSortMode.sortAlphabetically)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdrop1);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortTopRaters)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdrop1Blue);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortLowToHigh)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdrop1Red);
            else if (GameState.mLastSortMode == GameState.eSortMode.sortFriends)
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdrop1Friends);
            else
                lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mBackdrop1Green);

            lEffect.Begin();

            foreach (EffectPass lPass in lEffect.CurrentTechnique.Passes)
            {
                lPass.Begin();
                mGame.GraphicsDevice.VertexDeclaration = mDeclaration;
                mGame.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, farback1, 0, 2);

                lPass.End();
            }
            lEffect.End();

            // Reuses the textured effect and sets only xTexture; world, white colour, view and
            // projection keep the values set earlier in this method, because an Effect keeps its
            // parameter values between uses.
            lEffect = mGame.mRenderObjects.mEffectTexturedModel;
            lEffect.CurrentTechnique = lEffect.Techniques[0];
            lEffect.Parameters["xTexture"].SetValue(mGame.mRenderObjects.mLogoTexture);
            lEffect.Begin();

            foreach (EffectPass lPass in lEffect.CurrentTechnique.Passes)
            {
                lPass.Begin();
                mGame.GraphicsDevice.VertexDeclaration = mDeclaration;
                mGame.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, logoVerts, 0, 2);

                lPass.End();
            }
            lEffect.End();
        }

        /// <summary>
        /// Advances by a fixed 1/60 per call, so 60 calls add 1.0 to mrTime; calling both overloads
        /// in one frame advances time twice.
        /// </summary>
        public void Update()
        {
            // Tick forward the main game loop
            mrTime += 1.0f / 60.0f;
            mnUpdates++;
        }

        /// <summary>
        /// Builds every quad as six vertices: triangle (0,1,2) and triangle (3,4,5) share one
        /// diagonal, and the texture coordinates run from 0 at one edge to a chosen repeat count at
        /// the other.
        /// </summary>
        public void GenerateLevelVerts()
        {
            // The two heights used below: 0 is the low edge of the border strips, and 2 is their
            // high edge and the base of the mountains.
            float lfScrollBoundaryHack = 0.0f;
            float lfRotateTopWaterHack = 2.0f;

            if (levelVertices != null)
                levelVertices = null;
            // The floor's half-width along x is 10 * 1 * 100 = 1000 and its half-depth along z is
            // 10 * 1 = 10.
            float lfHexGridSize = 1.0f;
            float dwLevelScale = 10.0f;
            float dwCurrHeight = 0.0f;
            float dwNumVerts = 100.0f;

            levelVertices = new VertexPositionTexture[6];
            // u runs from 0 to 100 across the 2000-unit width, one texture width per 20 world
            // units; v goes from 1 at z = +10 to 0 at z = -10.
            levelVertices[0] = new VertexPositionTexture(new Vector3(-dwLevelScale * lfHexGridSize * dwNumVerts, dwCurrHeight, (dwLevelScale * lfHexGridSize)), new Vector2(0f, 1f));
            levelVertices[1] = new VertexPositionTexture(new Vector3(-dwLevelScale * lfHexGridSize * dwNumVerts, dwCurrHeight, (-dwLevelScale * lfHexGridSize)), new Vector2(0f, 0));
            levelVertices[2] = new VertexPositionTexture(new Vector3(dwLevelScale * lfHexGridSize * dwNumVerts, dwCurrHeight, (dwLevelScale * lfHexGridSize)), new Vector2(dwNumVerts, 1f));
            levelVertices[3] = new VertexPositionTexture(new Vector3(-dwLevelScale * lfHexGridSize * dwNumVerts, dwCurrHeight, (-dwLevelScale * lfHexGridSize)), new Vector2(0f, 0));
            levelVertices[4] = new VertexPositionTexture(new Vector3(dwLevelScale * lfHexGridSize * dwNumVerts, dwCurrHeight, (-dwLevelScale * lfHexGridSize)), new Vector2(dwNumVerts, 0));
            levelVertices[5] = new VertexPositionTexture(new Vector3(dwLevelScale * lfHexGridSize * dwNumVerts, dwCurrHeight, (dwLevelScale * lfHexGridSize)), new Vector2(dwNumVerts, 1f));

            if (farbackVerts != null)
                farbackVerts = null;

            float lfZscale = 16f;
            // The backdrop layers share the floor's x extent of ±1000 and span y from -0.5 up to
            // 16.
            float lfXPos = dwLevelScale * lfHexGridSize * dwNumVerts;
            float lfScrollYZero = 8.25f;
            farbackVerts = new VertexPositionTexture[6];
            farback1 = new VertexPositionTexture[6];
            logoVerts = new VertexPositionTexture[6];
            float lfABotPos = -0.5f;
            float lfXScaleWidth = dwNumVerts / 1.0f;
            // Far layer at z = 8.25; v is 0 at the top and 1 at the bottom, and u repeats 100
            // times across the width.
            farbackVerts[0] = new VertexPositionTexture(new Vector3(-lfXPos, lfZscale, lfScrollYZero), new Vector2(0.0f, 0.0f));
            farbackVerts[1] = new VertexPositionTexture(new Vector3(-lfXPos, lfABotPos, lfScrollYZero), new Vector2(0.0f, 1));
            farbackVerts[2] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(lfXScaleWidth, 0.0f));
            farbackVerts[3] = new VertexPositionTexture(new Vector3(-lfXPos, lfABotPos, lfScrollYZero), new Vector2(0.0f, 1));
            farbackVerts[4] = new VertexPositionTexture(new Vector3(+lfXPos, lfABotPos, lfScrollYZero), new Vector2(lfXScaleWidth, 1));
            farbackVerts[5] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(lfXScaleWidth, 0.0f));
            // The second layer sits 2.1 nearer the floor's z origin, at z = 8.25 - 2.1 = 6.15,
            // with the same size and mapping.
            lfScrollYZero -= 2.1f;
            farback1[0] = new VertexPositionTexture(new Vector3(-lfXPos, lfZscale, lfScrollYZero), new Vector2(0.0f, 0.0f));
            farback1[1] = new VertexPositionTexture(new Vector3(-lfXPos, lfABotPos, lfScrollYZero), new Vector2(0.0f, 1));
            farback1[2] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(lfXScaleWidth, 0.0f));
            farback1[3] = new VertexPositionTexture(new Vector3(-lfXPos, lfABotPos, lfScrollYZero), new Vector2(0.0f, 1));
            farback1[4] = new VertexPositionTexture(new Vector3(+lfXPos, lfABotPos, lfScrollYZero), new Vector2(lfXScaleWidth, 1));
            farback1[5] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(lfXScaleWidth, 0.0f));
            // The logo plane goes to z = 6.15 - 3.72 = 2.43 and spans y from -0.5 to 5.
            lfScrollYZero -= 3.720f;
            lfZscale = 5.0f;
            lfXPos = -lfXPos;
            // With lfXPos = -9.48, vertices 0, 1 and 3 sit at x = +9.48 with u = 0 and the rest at
            // x = -9.48 with u = 1, so the logo's texture runs toward -x over a width of 18.96.
            lfXPos = -9.48f;
            lfABotPos = -0.5f;
            lfXScaleWidth = 1.0f;
            logoVerts[0] = new VertexPositionTexture(new Vector3(-lfXPos, lfZscale, lfScrollYZero), new Vector2(0.0f, 0.0f));
            logoVerts[1] = new VertexPositionTexture(new Vector3(-lfXPos, lfABotPos, lfScrollYZero), new Vector2(0.0f, 1));
            logoVerts[2] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(lfXScaleWidth, 0.0f));
            logoVerts[3] = new VertexPositionTexture(new Vector3(-lfXPos, lfABotPos, lfScrollYZero), new Vector2(0.0f, 1));
            logoVerts[4] = new VertexPositionTexture(new Vector3(+lfXPos, lfABotPos, lfScrollYZero), new Vector2(lfXScaleWidth, 1));
            logoVerts[5] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(lfXScaleWidth, 0.0f));


            // Scrolly cloud
            lfZscale = 50.0f;
            // The top edge is at y = 50, z = 26 and the bottom edge at y = -25, z = 52, so the
            // plane leans; u runs 0 to 10 across the 600-unit width.
            lfXPos = 300.0f;
            lfScrollYZero = 52.0f;
            scrollyCloudVerts = new VertexPositionTexture[6];
            scrollyCloudVerts[0] = new VertexPositionTexture(new Vector3(-lfXPos, lfZscale, lfScrollYZero/2f), new Vector2(0.0f, 0));
            scrollyCloudVerts[1] = new VertexPositionTexture(new Vector3(-lfXPos, -lfZscale/2, lfScrollYZero), new Vector2(0.0f, 1));
            scrollyCloudVerts[2] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero/2f), new Vector2(10.0f, 0));
            scrollyCloudVerts[3] = new VertexPositionTexture(new Vector3(-lfXPos, -lfZscale/2, lfScrollYZero), new Vector2(0.0f, 1));
            scrollyCloudVerts[4] = new VertexPositionTexture(new Vector3(lfXPos, -lfZscale/2, lfScrollYZero), new Vector2(10.0f, 1));
            scrollyCloudVerts[5] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero/2f), new Vector2(10.0f, 0));

            // Distant mountains
            DistantMountains = new VertexPositionTexture[6];
            // Spans x ±60 and y from 2 up to 15 at z = 20; u running from -1 to 2 lays three
            // texture widths across the quad.
            lfZscale = 15.0f;
            lfXPos = 60.0f;
            lfScrollYZero = dwLevelScale * 2f;
            DistantMountains[0] = new VertexPositionTexture(new Vector3(-lfXPos, lfZscale, lfScrollYZero), new Vector2(-1.0f, 0));
            DistantMountains[1] = new VertexPositionTexture(new Vector3(-lfXPos, lfRotateTopWaterHack, lfScrollYZero), new Vector2(-1.0f, 1));
            DistantMountains[2] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(2.0f, 0));
            DistantMountains[3] = new VertexPositionTexture(new Vector3(-lfXPos, lfRotateTopWaterHack, lfScrollYZero), new Vector2(-1.0f, 1));
            DistantMountains[4] = new VertexPositionTexture(new Vector3(lfXPos, lfRotateTopWaterHack, lfScrollYZero), new Vector2(2.0f, 1));
            DistantMountains[5] = new VertexPositionTexture(new Vector3(lfXPos, lfZscale, lfScrollYZero), new Vector2(2.0f, 0));

            // Slots are written by explicit index below, not in order, so which vertices form a
            // triangle depends only on the index each one is given.
            edgeVertices = new VertexPositionTexture[10 /* Number of triangles for 4 walls */ * 3 /* Number of verts per triangle */];
            // With a level scale of 10: ±10 is the floor edge, ±25 the outer slope edge, ±20 the
            // far z edge, and the heights are 2 (high) and 0 (low).
            float lfPosX = dwLevelScale;
            float lfNegX = -dwLevelScale;
            float lfPosX50 = dwLevelScale * 2.5f;
            float lfNegX50 = -dwLevelScale * 2.5f;
            float lfPosZ = dwLevelScale;
            float lfNegZ = -dwLevelScale;
            float lfNegZ100 = -dwLevelScale * 2.0f;
            float lfPosZ100 = dwLevelScale * 2.0f;
            float lfZheight = lfRotateTopWaterHack;
            float lfZlowheight = lfScrollBoundaryHack;

            // Vertices 0-5 form a strip along the +z side, x = ±31.25 (25 * 1.25), rising from y =
            // 0 at z = 10 to y = 2 at z = 20.
            edgeVertices[0] = new VertexPositionTexture(new Vector3(lfNegX50 * 1.25f, lfZheight, lfPosZ100 * 1.0f), new Vector2(0.0f, 1f));
            edgeVertices[1] = new VertexPositionTexture(new Vector3(lfNegX50 * 1.25f, lfZlowheight, lfPosZ), new Vector2(0.0f, 0));
            edgeVertices[2] = new VertexPositionTexture(new Vector3(lfPosX50 * 1.25f, lfZheight, lfPosZ100 * 1.0f), new Vector2(1, 1));
            edgeVertices[3] = new VertexPositionTexture(new Vector3(lfNegX50 * 1.25f, lfZlowheight, lfPosZ), new Vector2(0.0f, 0));
            edgeVertices[4] = new VertexPositionTexture(new Vector3(lfPosX50 * 1.25f, lfZlowheight, lfPosZ), new Vector2(1, 0));
            edgeVertices[5] = new VertexPositionTexture(new Vector3(lfPosX50 * 1.25f, lfZheight, lfPosZ100 * 1.0f), new Vector2(1, 1));
            // Vertices 12-17 form the left slope, rising from x = -10 at y = 0 to x = -25 at y = 2
            // across z = ±10.
            edgeVertices[12] = new VertexPositionTexture(new Vector3(lfNegX, lfZlowheight, lfPosZ), new Vector2(0.0f, 0));
            edgeVertices[13] = new VertexPositionTexture(new Vector3(lfNegX, lfZlowheight, lfNegZ), new Vector2(1, 0));
            edgeVertices[14] = new VertexPositionTexture(new Vector3(lfNegX50, lfZheight, lfPosZ), new Vector2(0.0f, 1));
            edgeVertices[15] = new VertexPositionTexture(new Vector3(lfNegX, lfZlowheight, lfNegZ), new Vector2(0.0f, 1));
            edgeVertices[16] = new VertexPositionTexture(new Vector3(lfNegX50, lfZheight, lfNegZ), new Vector2(1, 1));
            edgeVertices[17] = new VertexPositionTexture(new Vector3(lfNegX50, lfZheight, lfPosZ), new Vector2(1, 0));
            // Vertices 6-11 mirror the left slope on the right, from x = +10 at y = 0 to x = +25
            // at y = 2.
            edgeVertices[6] = new VertexPositionTexture(new Vector3(lfPosX, lfZlowheight, lfPosZ), new Vector2(0.0f, 0));
            edgeVertices[7] = new VertexPositionTexture(new Vector3(lfPosX, lfZlowheight, lfNegZ), new Vector2(1, 0));
            edgeVertices[8] = new VertexPositionTexture(new Vector3(lfPosX50, lfZheight, lfPosZ), new Vector2(0.0f, 1));
            edgeVertices[9] = new VertexPositionTexture(new Vector3(lfPosX, lfZlowheight, lfNegZ), new Vector2(0.0f, 1));
            edgeVertices[10] = new VertexPositionTexture(new Vector3(lfPosX50, lfZheight, lfNegZ), new Vector2(1, 1));
            edgeVertices[11] = new VertexPositionTexture(new Vector3(lfPosX50, lfZheight, lfPosZ), new Vector2(1, 0));
            // Vertices 18-23 lie flat at y = 0, covering x = ±10 from z = -10 back to z = -20.
            edgeVertices[18] = new VertexPositionTexture(new Vector3(lfNegX, lfZlowheight, lfNegZ100), new Vector2(0.0f, 1));
            edgeVertices[19] = new VertexPositionTexture(new Vector3(lfNegX, lfZlowheight, lfNegZ), new Vector2(0.0f, 0));
            edgeVertices[20] = new VertexPositionTexture(new Vector3(lfPosX, lfZlowheight, lfNegZ100), new Vector2(1, 1));
            edgeVertices[21] = new VertexPositionTexture(new Vector3(lfNegX, lfZlowheight, lfNegZ), new Vector2(0.0f, 0));
            edgeVertices[22] = new VertexPositionTexture(new Vector3(lfPosX, lfZlowheight, lfNegZ), new Vector2(1, 0));
            edgeVertices[23] = new VertexPositionTexture(new Vector3(lfPosX, lfZlowheight, lfNegZ100), new Vector2(1, 1));
        }

    }
}
