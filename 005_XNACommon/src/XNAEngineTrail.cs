/*
 * Keeps a list of 3D points that each fade by repeated multiplication on every Update and are
 * dropped once their alpha reaches the threshold. Draw turns the remaining points into one grey
 * line strip whose vertex alpha follows each point's fade. Draw and DrawModel both read
 * mRenderProperties, which the caller must assign. DrawModel also indexes mOffsets once per mesh,
 * so it needs at least as many entries as the model has meshes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNACommon
{
    // temporary, just prototyping effect
    public class XNAEngineTrail
    {
        private class XNAEngineTrailNode
        {
            public float X;
            public float Y;
            public float Z;

            /// <summary>
            /// Starts fully opaque and is multiplied by mFadeFactor on each Update.
            /// </summary>
            public float A = 1.0f;

            public XNAEngineTrailNode(float lx, float ly, float lz)
            {
                X = lx;
                Y = ly;
                Z = lz;
            }
        }

        public Model tempTrailModel;
        private List<XNAEngineTrailNode> mNodes;
        /// <summary>
        /// At the default 0.1, alpha goes 1, 0.1, 0.01 over successive Updates.
        /// </summary>
        public float mFadeFactor;
        /// <summary>
        /// Nodes at or below it are removed. Defaults to zero, which repeated multiplication by a
        /// positive factor below 1 reaches through float underflow.
        /// </summary>
        public float mFadeoutThreshold;
        public XNARenderProperties mRenderProperties;

        public Vector3[] mOffsets;
        public Color mTrailColour;
        public Effect mTextureQuad;

        public XNAEngineTrail()
        {
            mNodes = new List<XNAEngineTrailNode>();
            mFadeFactor = 0.1f;
            mTrailColour = Color.BlanchedAlmond;
        }
        
        public void AddNode(Vector3 loc)
        {
            AddNode(loc.X, loc.Y, loc.Z);
        }

        public void AddNode(float lx, float ly, float lz)
        {
            XNAEngineTrailNode lNode = new XNAEngineTrailNode(lx, ly, lz);
            mNodes.Add(lNode);
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < mNodes.Count; ++i )
            {
                XNAEngineTrailNode lNode = mNodes[i];
                // Nodes are faded in insertion order, so older nodes are always fainter than newer
                // ones.
                lNode.A *= mFadeFactor;

                if(lNode.A <= mFadeoutThreshold)
                {
                    mNodes.Remove(lNode);
                    // Removal shifts the next node into slot i; stepping back keeps it from being
                    // skipped.
                    --i;
                }
            }
        }

        public void Draw()
        {
            VertexPositionColor[] verts = new VertexPositionColor[mNodes.Count];
            for (int i = 0; i < mNodes.Count; ++i )
            {
                XNAEngineTrailNode lNode = mNodes[i];
                verts[i].Position = new Vector3(lNode.X, lNode.Y, lNode.Z);
                // Alpha 0.1 gives 25.5, truncated to 25; RGB is fixed at 128 grey.
                verts[i].Color = new Color(128, 128, 128, (int)(byte)(lNode.A * 255));
            }

            // Two nodes make one line segment.
            if (verts.Length > 1) {
                mRenderProperties.mGraphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, verts, 0, verts.Length - 1);
            }
        }

        public void DrawModel(Model m, Vector3 lPos, Vector3 lRot)
        {
            // Copy any parent transforms.
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            // Draw the model.
            int j = 0;
            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    // j counts meshes, not effects, so every effect in one mesh shares
                    // mOffsets[j]. The angles rotate about X, then Y, then Z.
                    Matrix lRotMatrix = Matrix.CreateRotationX(lRot.X + mOffsets[j].X) * Matrix.CreateRotationY(lRot.Y + mOffsets[j].Y) * Matrix.CreateRotationZ(lRot.Z + mOffsets[j].Z);

                    effect.EnableDefaultLighting();
                    effect.View = mRenderProperties.mView;
                    effect.Projection = mRenderProperties.mProjection;
                    // Applies the mesh rotation first, then the bone transform, then a move to
                    // lPos plus the same mesh offset, which shifts position as well as adding to
                    // the angles.
                    effect.World = lRotMatrix * transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(lPos + mOffsets[j]);
                }
                mesh.Draw();
                ++j;
            }
        }
    }
}
