/*
 * Runs a fixed pool of 3D model particles. Update sometimes spawns one bouncing particle, then
 * steps every particle by the frame time. Render draws each active particle that has no sprite
 * texture as a lit model. Init must run before Load, which fills model slot 0 used by spawned
 * particles. Update also stores the camera that DrawModel reads, so it must precede Render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNACommon.Particles;


namespace XNACommon
{
    public class PGParticleSystem
    {
        #region Overall Setup
        private const int V_NUM_PARTICLES = 4096;
        private const int V_NUM_MODELS = 16;

        float mAspectRatio;

        //Storage:
        ContentManager mContent;


        PGParticle[] maParticle;
        public Model[] maModels;

        Random mRand;

        Effect SpriteBatchEffect;

        public void Init(float lAspectRatio, ContentManager lContent)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            maParticle = new PGParticle[V_NUM_PARTICLES];

            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                maParticle[a] = new PGParticle();
                maParticle[a].Init(lContent, lAspectRatio);
            }

            maModels = new Model[V_NUM_MODELS];

            for(int a  = 0; a < V_NUM_MODELS; a++)
            {
                // Empty placeholder models built on the content manager's graphics device, so
                // every slot holds a Model before Load replaces slot 0.
                maModels[a] = new Model(((IGraphicsDeviceService)lContent.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice, new System.Collections.Generic.List<ModelBone>(), new System.Collections.Generic.List<ModelMesh>());
            }

            mRand = new Random();
        }
        #endregion

        #region Updating and particle control
        public void Load()
        {
            SpriteBatchEffect = mContent.Load<Effect>("AdditiveSpriteShader");

            maModels[0] = mContent.Load<Model>("laser_orb");
        }

        Vector3 mCamTarg;
        Vector3 mCamPos;

        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {
            mCamPos = lCamPos;
            mCamTarg = lCamTarg;

            // Next(10) < 2 is true for 2 of the 10 possible values, so about one call in five
            // spawns a particle. Random.Next excludes its upper bound, so p has X and Z of -1 or 0
            // and Y always 1, while m has X and Z from -15 to 14 and Y from 11 to 13.
            if (mRand.Next(10) < 2)
            {
                Vector3 p = new Vector3(mRand.Next(-1, 1), mRand.Next(1, 2), mRand.Next(-1, 1));
                Vector3 m = new Vector3(mRand.Next(-15, 15), mRand.Next(11, 14), mRand.Next(-15, 15));


                int id = GetFreeParticleSlot();
                maParticle[id].Activate(p, m, true, true, 10.0f, maModels[0]);
                maParticle[id].mbBounceOffZeroY = true;
            }

            float et = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                // Update is called on every particle, active or not.
                maParticle[a].Update(et);        
            }
        }

        /// <summary>
        /// Linear scan for the first inactive slot. When all 4096 slots are active, it returns 0.
        /// </summary>
        public int GetFreeParticleSlot()
        {
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                if (!maParticle[a].mbActive)
                {
                    return a;
                }
            }

            return 0;
        }
        #endregion

        #region Rendering
        public void Render()
        {



            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                if (maParticle[a].mbActive)
                {
                    if (maParticle[a].mSpriteTexture == null)
                    {
                        DrawModel(maParticle[a].mModel, maParticle[a].mPos, maParticle[a].mRotation, maParticle[a].mBasicEffect);
                    }
                }
            }
        }


        public void DrawModel(Model m, Vector3 lPos, Vector3 lRot, BasicEffect lEffect)
        {
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            // 45-degree field of view, with near and far planes at 1 and 10000.
            Matrix proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45f), mAspectRatio, 1.0f, 10000.0f);
            Matrix lV = Matrix.CreateLookAt(mCamPos, mCamTarg, Vector3.Up);

            // XNA multiplies row vectors, so the X rotation applies first, then Y, then Z, then
            // the bone transform, and finally the translation to lPos.
            Matrix lOrientation = (Matrix.CreateRotationX(lRot.X) *
                    Matrix.CreateRotationY(lRot.Y) *
                    Matrix.CreateRotationZ(lRot.Z));

            foreach (ModelMesh mesh in m.Meshes)
            {
                // foreach casts each effect to BasicEffect, so a mesh that uses another effect
                // type throws InvalidCastException.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();

                    effect.View = lV;
                    effect.Projection = proj;
                    effect.World = lOrientation * transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(lPos);
                }
                mesh.Draw();
            }
        }

        #endregion
    }
}
