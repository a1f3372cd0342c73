/*
 * AlvaRenThing allocates a zeroed table of 1024 ints and stores an aspect ratio and content
 * manager through Init, while its Load, Render and Update bodies are empty. XNA2dPhysicsObject
 * pairs a Farseer rectangle body and geom with a texture, and draws that texture through a shared
 * SpriteBatch at the body's position and rotation. The first constructor sizes the body and geom
 * from the texture. The second leaves texture, body and geom null, so they must be assigned
 * through the public fields before Render, which throws otherwise. Render(float) stores a world
 * scale that later Render() calls keep using.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon
{
    public class AlvaRenThing
    {
        /// <summary>
        /// Capacity of maThing; the constructor allocates exactly this many entries.
        /// </summary>
        private const int V_MAX_THINGS = 1024;

        private int[] maThing;

        private float mAspectRatio;
        private ContentManager mContent;

        public AlvaRenThing()
        {
            maThing = new int[V_MAX_THINGS];

            // A new int array already holds zeros, so after this loop every entry is still zero.
            for (int i = 0; i < V_MAX_THINGS; ++i)
            {
                maThing[i] = 0;
            }
        }

        /// <summary>
        /// Only stores both values; nothing else in this class reads them.
        /// </summary>
        public void Init(float aspectRatio, ContentManager Content)
        {
            mAspectRatio = aspectRatio;
            mContent = Content;
        }

        public void Load()
        {
        }

        public void Render()
        {
        }

        public void Update(GameTime gameTime, Vector3 lCamPos, Vector3 lCamTarg)
        {
        }
    }


    ///////////////////////////////////////////////////////////////////////////
    // XNA 2d Physics Object class
    ///////////////////////////////////////////////////////////////////////////

    public class XNA2dPhysicsObject
    {
        /// <summary>
        /// Multiplies both the body position and the sprite scale at draw time. It stays 1 until
        /// Render(float) sets it, and later Render() calls reuse that value.
        /// </summary>
        private float mrWorldScale;
        public FarseerGames.FarseerPhysics.Collisions.Geom mGeom;
        public FarseerGames.FarseerPhysics.Dynamics.Body mBody;
        public Texture2D mTexture;
        public Color mColor;
        /// <summary>
        /// Per-object sprite scale; the drawn scale is this times mrWorldScale.
        /// </summary>
        private float mrScale;
        /// <summary>
        /// Texture centre, so the sprite is centred on the body position and rotates about its
        /// middle.
        /// </summary>
        private Vector2 mOrigin;
        /// <summary>
        /// Added after world scaling, so it shifts the sprite in screen pixels and is not itself
        /// scaled.
        /// </summary>
        public Vector2 mOffset;
        private FarseerGames.FarseerPhysics.PhysicsSimulator mPhysics;
        private SpriteBatch mSpriteBatch;
        public Object mUserData;

        //constructor 1
        public XNA2dPhysicsObject(FarseerGames.FarseerPhysics.PhysicsSimulator lPhysics, SpriteBatch lSpriteBatch, Texture2D lTexture, Vector2 lPos, float lrMass)
        {
            mSpriteBatch = lSpriteBatch;
            mColor = Color.White;
            mTexture = lTexture;
            // Must follow the mTexture assignment because SetScale throws on a null texture; it
            // also computes mOrigin.
            SetScale(1.0f);
            mrWorldScale = 1.0f;
            // Body and geom take the texture's pixel size, so a 64x32 texture gives a 64x32
            // rectangle.
            mBody = FarseerGames.FarseerPhysics.Factories.BodyFactory.Instance.CreateRectangleBody(lPhysics, mTexture.Width, mTexture.Height, lrMass);
            mGeom = FarseerGames.FarseerPhysics.Factories.GeomFactory.Instance.CreateRectangleGeom(lPhysics, mBody, mTexture.Width, mTexture.Height);
            // Lets code holding only the geom get back to this object.
            mGeom.Tag = this;

            // Set initial position
            mBody.Position = lPos;
            mPhysics = lPhysics;
        }

        //constructor 2
        public XNA2dPhysicsObject(SpriteBatch lSpriteBatch, FarseerGames.FarseerPhysics.PhysicsSimulator lPhysics)
        {
            // Sets the scale directly because SetScale would throw while mTexture is null; mOrigin
            // stays zero until SetScale runs after a texture is assigned.
            mrScale = 1.0f;
            mSpriteBatch = lSpriteBatch;
            mColor = Color.White;
            mTexture = null;
            mrWorldScale = 1.0f;
            mPhysics = lPhysics;
        }

        /// <summary>
        /// Recomputes the origin from the current texture and resets mOffset to zero, so call it
        /// after assigning a texture and before setting mOffset.
        /// </summary>
        public void SetScale(float lrScale)
        {
            // Sanity check for body/geom initialisation
            if (mTexture == null)
                throw new Exception("Set a texture before calling scale!");

            mrScale = lrScale;
            mOrigin = new Vector2(((float)mTexture.Width) / 2.0f, ((float)mTexture.Height) / 2.0f);
            mOffset = new Vector2(0.0f);
        }

        public void Render()
        {
            // Sanity check for body/geom initialisation
            if (mBody == null)
                throw new Exception("Set a Body before calling render!");
            if (mGeom == null)
                throw new Exception("Set a Geom before calling render!");
            if (mSpriteBatch == null)
                throw new Exception("Set a mSpriteBatch before calling render!");
            if (mTexture == null)
                throw new Exception("Set a mTexture before calling render!");

            Vector2 lPos = mBody.Position;
            // Body at (10, 5) with world scale 2 is drawn at (20, 10), plus mOffset.
            lPos *= mrWorldScale;

            // mrScale 0.5 with world scale 2 draws at scale 1.0.
            float lrScale = mrScale * mrWorldScale;

            mSpriteBatch.Draw(mTexture,
                				lPos + mOffset,
                                null,
                				mColor,
				                mBody.Rotation,
				                mOrigin,
				                lrScale,
				                SpriteEffects.None,
                				0.0f);
        }

        public void Render(float lrScale)
        {
            // Stored before the checks, so the new scale persists even if a check throws.
            mrWorldScale = lrScale;

            // Sanity check for body/geom initialisation
            if (mBody == null)
                throw new Exception("Set a Body before calling render!");
            if (mGeom == null)
                throw new Exception("Set a Geom before calling render!");
            if (mSpriteBatch == null)
                throw new Exception("Set a mSpriteBatch before calling render!");
            if (mTexture == null)
                throw new Exception("Set a mTexture before calling render!");

            Vector2 lPos = mBody.Position;
            lPos *= mrWorldScale;

            float lrDrawScale = mrScale * mrWorldScale;

            mSpriteBatch.Draw(mTexture,
                				lPos + mOffset,
                                null,
                				mColor,
				                mBody.Rotation,
				                mOrigin,
				                lrDrawScale,
				                SpriteEffects.None,
                				0.0f);
        }

        /// <summary>
        /// Afterwards Render throws because mBody is null, and a second Remove call fails on
        /// mBody.Dispose.
        /// </summary>
        public void Remove()
        {
            mBody.Dispose();
            mGeom.Dispose();
            mBody = null;
            mGeom = null;
        }
    }
}
