/*
 * Collects flat textured quads during a frame and draws them all in one call. AddShadow appends
 * six vertices per quad to a fixed array until the capacity given to the constructor is reached.
 * Render3D sets blend, depth and cull state, draws every queued quad through the game's
 * textured-model effect, and empties the queue. Quads must therefore be re-added every frame
 * before Render3D is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace BasicXNAProject
{
    public class ShadowManager
    {
        VertexPositionColorTexture[] shadowVerts;
        int mnShadows;
        int mnMaxShadows;
        Game1 mGame;

        int mnVerts;

        Texture2D mTexture;
        VertexDeclaration mDeclaration;

        public ShadowManager(Game1 lGame, int lnMaxShadows, Texture2D lTexture)
        {
            mGame = lGame;
            mnMaxShadows = lnMaxShadows;
            // Six vertices per quad, two triangles each, with no index buffer.
            shadowVerts = new VertexPositionColorTexture[mnMaxShadows * 6];
            mDeclaration = new VertexDeclaration(VertexPositionColorTexture.VertexElements);
            mTexture = lTexture;
        }

        public void AddShadow(Vector3 TL, Vector3 BR, Vector3 TR, Vector3 BL, Color lColor)
        {
            // Quads added past capacity are silently dropped for the rest of the frame.
            if (mnShadows >= mnMaxShadows) return;

            mnShadows++;

            // Texture coordinates put TL at (0,0), TR at (1,0), BL at (0,1) and BR at (1,1).
            float yTC = 0;
            float xTCL = 1;
            float yTCB = 1;
            float xTCR = 0;

            Vector3 position;
            Vector2 textCoord;
            // Every vertex takes TL's height, so the quad lies flat on a horizontal plane, and the
            // Y values of the other three corners are ignored.
            float height = TL.Y;
            Color color = lColor;
            // The first triangle is TR, BL, TL and the second is TR, BR, BL, sharing the TR–BL
            // diagonal.
            position = new Vector3(TR.X, height, TR.Z);
            textCoord = new Vector2(xTCL, yTC);
            shadowVerts[mnVerts] = new VertexPositionColorTexture( position, color, textCoord);
            mnVerts++;

            position = new Vector3(BL.X, height, BL.Z);
            textCoord = new Vector2(xTCR, yTCB);
            shadowVerts[mnVerts] = new VertexPositionColorTexture( position, color, textCoord);
            mnVerts++;

            position = new Vector3(TL.X, height, TL.Z);
            textCoord = new Vector2(xTCR, yTC);
            shadowVerts[mnVerts] = new VertexPositionColorTexture( position, color, textCoord);
            mnVerts++;

            position = new Vector3(TR.X, height, TR.Z);
            textCoord = new Vector2(xTCL, yTC);
            shadowVerts[mnVerts] = new VertexPositionColorTexture(position, color, textCoord);
            mnVerts++;

            position = new Vector3(BR.X, height, BR.Z);
            textCoord = new Vector2(xTCL, yTCB);
            shadowVerts[mnVerts] = new VertexPositionColorTexture( position, color, textCoord);
            mnVerts++;

            position = new Vector3(BL.X, height, BL.Z);
            textCoord = new Vector2(xTCR, yTCB);
            shadowVerts[mnVerts] = new VertexPositionColorTexture( position, color, textCoord);
            mnVerts++;
        }

        public void Render3D(bool lbAdditive)
        {
            // With nothing queued, the method returns before touching any render state.
            if (mnShadows == 0) 
                return;

            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;

            if (lbAdditive)
            {
                // Additive mode adds the source colour onto the destination unchanged.
                mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }
            else
            {
                // In this mode the result is destination × (1 − source alpha). The source colour
                // is discarded and the quad only darkens what lies beneath it.
                mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.SourceBlend = Blend.Zero;
                mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            // Depth testing stays on so the quads are hidden behind nearer geometry. Depth writes
            // are off so the quads do not occlude anything drawn later.
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            mGame.mRenderProperties.mGraphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // Culling is disabled because the two triangles are wound in opposite directions.
            mGame.GraphicsDevice.RenderState.CullMode = CullMode.None;

            // The vertices are already in world space, so the world matrix is the identity.
            Matrix Translation = Matrix.Identity;
            Effect cEffect = mGame.mRenderObjects.mEffectTexturedModel;
            cEffect.CurrentTechnique = mGame.mRenderObjects.mEffectTexturedModel.Techniques[0];
            cEffect.Parameters["xColor"].SetValue(new Vector4(1, 1, 1, .45f));
            cEffect.Parameters["xView"].SetValue(mGame.mRenderProperties.mView);
            cEffect.Parameters["xProjection"].SetValue(mGame.mRenderProperties.mProjection);
            cEffect.Parameters["xTexture"].SetValue(mTexture);
            cEffect.Parameters["xWorld"].SetValue(Translation);
            cEffect.Begin();

            foreach (EffectPass pass in cEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                mGame.GraphicsDevice.VertexDeclaration = mDeclaration;
                // The primitive count is in triangles, which is two per queued quad.
                mGame.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, shadowVerts, 0, mnShadows * 2);
                pass.End();
            }
            cEffect.End();
            // Only the cull mode is restored here, and it is set to a fixed value rather than the
            // previous one. Blending and depth-write settings stay as set above for whatever draws
            // next.
            mGame.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            // Resetting both counters empties the queue for the next frame.
            mnShadows = 0;
            mnVerts = 0;
        }
    }
}
