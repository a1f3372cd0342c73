/*
 * Keeps a fixed pool of 2D sprite particles and a queue of the inactive ones, so adding a particle
 * dequeues a slot and killing one enqueues it back. Update advances each active particle, shifts
 * it by the camera move and derives its draw colour from its alpha. Render then culls particles
 * far outside the viewport, returning them to the queue, and draws the rest in one SpriteBatch
 * pass. In threaded mode a worker thread runs Update when UpdateAsync signals it, and the slot and
 * render paths spin on mbUpdateIsProcessing first because both sides write the shared queue. Init
 * must run before anything else, and InitWithThreading must run before UpdateAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace XNACommon
{
    /// <summary>
    /// Every path in this class that clears mbActive also enqueues that particle, so the queue
    /// mirrors the inactive part of the pool; RefillFreeQueue rebuilds the queue from the flags.
    /// </summary>
    public class PG2DParticleSystem
    {
        #region Overall Setup

        /// <summary>
        /// Pool size. Init overwrites it with ParticleCount, and every loop here uses it as its
        /// bound over maParticle, so it must equal the array length.
        /// </summary>
        public int V_NUM_PARTICLES = 1024;

        float mAspectRatio;

        //Storage:
        ContentManager mContent;
        
        /// <summary>
        /// Points at the particle most recently handed out by GetFreeParticleSlot.
        /// </summary>
        public PG2DParticle mLastParticle;
        
        public PG2DParticle[] maParticle;

        /// <summary>
        /// Inactive particles waiting for reuse. Init fills it with the whole pool, and Update,
        /// both Render overloads and reset refill it whenever they deactivate a particle.
        /// </summary>
        Queue<PG2DParticle> mFreeParticles;

        Random mRand;

        SpriteBatch mSpriteBatch;

        XNAUVCoord mCoord;

        //Settings
        public Vector2 mCamPos;
        /// <summary>
        /// Offset tested only when mTestSecondaryCamera is set. A particle outside the primary
        /// margin but inside this camera's margin is not drawn that frame, but it stays active.
        /// </summary>
        public Vector2 mSecondaryCamPos;
        public bool mTestSecondaryCamera = false;
        /// <summary>
        /// When false, the first Render overload skips culling entirely and draws every updated
        /// particle at its primary-camera position.
        /// </summary>
        public bool mTestPrimaryCamera = true;

        /// <summary>
        /// Viewport size used for culling. A particle survives if its screen position lies no more
        /// than 512 units beyond any edge, which gives X from -512 to 1792 with the default width
        /// of 1280.
        /// </summary>
        public float mCurrentViewportWidth = 1280;
        public float mCurrentViewportHeight = 720;


        /// <summary>
        /// Offset added to every active particle's position on each Update. It persists until
        /// MoveCam sets a new value.
        /// </summary>
        Vector2 mCamMove;

        //counters
        int mnUpdates;
        /// <summary>
        /// Number of particles that were active when the last Update pass reached them, including
        /// the ones that pass killed.
        /// </summary>
        public int mnActiveParticles;
        /// <summary>
        /// Index returned by the most recent Add call.
        /// </summary>
        public int mnLastPart;


        //Multithreading stuff        
        volatile float mrThreadedUpdateTime;
        /// <summary>
        /// The camera reaches the worker as two volatile floats, because C# does not allow volatile
        /// on a struct such as Vector2.
        /// </summary>
        volatile float mThreadedCamPosX;
        volatile float mThreadedCamPosY;

        Thread thread;
        /// <summary>
        /// Manual-reset event that UpdateAsync sets to wake the worker, and that the worker resets
        /// after each pass. It is created once, and its existence also marks threading as started.
        /// </summary>
        EventWaitHandle ewh;

        /// <summary>
        /// True while the worker is inside Update. HoldUntilProcessingHasFinished spins on it
        /// before callers touch the queue or the particles.
        /// </summary>
        public volatile bool mbUpdateIsProcessing = false;

        /// <summary>
        /// The worker checks this only after each pass, so setting it ends the loop after the next
        /// signalled update rather than at once.
        /// </summary>
        public bool mbQuit = false;

        /// <summary>
        /// Hardware thread index passed to SetProcessorAffinity when the worker starts, so it must
        /// be set before InitWithThreading.
        /// </summary>
        public int mnThreadAffinity = 3;

        /// <summary>
        /// The pool must exist before StartRenderThread, because the worker's first signalled
        /// Update walks maParticle.
        /// </summary>
        public void InitWithThreading( Game game, float lAspectRatio, ContentManager lContent, SpriteBatch lSpriteBatch, int ParticleCount )
        {
            Init( lAspectRatio, lContent, lSpriteBatch, ParticleCount );
            StartRenderThread( game );
        }

        public void Init(float lAspectRatio, ContentManager lContent, SpriteBatch lSpriteBatch, int ParticleCount)
        {
            V_NUM_PARTICLES = ParticleCount;
            mnUpdates = 0;
            mCamMove = Vector2.Zero;
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            maParticle = new PG2DParticle[V_NUM_PARTICLES];


            mFreeParticles = new Queue<PG2DParticle>();

            // Each particle records its own array index so that a queue entry can be mapped back
            // to its slot. At this point every particle is in the free queue.
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                maParticle[a] = new PG2DParticle();
                maParticle[a].mArrayIndex = a;
                mFreeParticles.Enqueue(maParticle[a]);
            }
                        
            // Render depends on this SpriteBatch. The throw stops Init after the pool is built but
            // before mRand and mSpriteBatch are set.
            if (lSpriteBatch == null)
            {
                throw new Exception("Spritebatch can't be null for particle system!");
            }

            mRand = new Random();

            mSpriteBatch = lSpriteBatch;

            mCoord = new XNAUVCoord();
                        
        }

        //In "normal" games, you probably shouldn't need to ever call this.
        //It is used exclusively in threaded updating applications.
        public void RefillFreeQueue()
        {
            Console.WriteLine("Verifying and refilling free Queue");
            // Discards the queue and re-enqueues every inactive particle in index order. Any
            // duplicate or missing entries are dropped, and each inactive particle is queued once
            // again.
            mFreeParticles.Clear();

            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                if (!maParticle[a].mbActive)
                {
                    mFreeParticles.Enqueue(maParticle[a]);
                }
            }

        }

        #endregion

        public void reset()
        {
            // Only active particles are enqueued here. Inactive ones are taken to be in the queue
            // already, so none is added twice.
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                if (maParticle[a].mbActive)
                {
                    maParticle[a].mbActive = false;
                    mFreeParticles.Enqueue(maParticle[a]);
                };
            }
        }

        //DEBUG
        public int getNumUsedParticles()
        {
            // The used count is derived from the queue size. n falls below zero only when the
            // queue holds more entries than the pool has particles, meaning some particle is
            // queued more than once, and the "!" marks that case.
            int n = V_NUM_PARTICLES - mFreeParticles.Count;
            if (n < 0)
            {
                Console.Write("!");
            }
            return n;
        }

        #region Updating and particle control
        public void Load()
        {
            
        }


        //This is the BIG BANANA update where the heavy lifting is done
        public void Update(float lrStep, Vector2 lCamPos)
        {
            // Counts updates so that Render can warn when it runs before any Update.
            mnUpdates++;
            // Stored for Render, which adds it to each particle's position to get screen
            // coordinates.
            mCamPos = lCamPos;

            mnActiveParticles = 0;

            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                if (maParticle[a].mbActive)
                {
                    mnActiveParticles++;

                    //This is an expensive call 
                    maParticle[a].Update(lrStep);

                    //move for camera
                    maParticle[a].mPos.X += mCamMove.X;
                    maParticle[a].mPos.Y += mCamMove.Y;

                    // Effective alpha is mrAlpha plus mrBaseAlpha on a 0-255 scale. For example,
                    // 100 + 27.5 = 127.5 gives a colour W of 0.5, and any sum at or below 0 kills
                    // the particle.
                    float ra = maParticle[a].mrAlpha + maParticle[a].mrBaseAlpha;
                    if (ra <= 0) //Kill after alpha is gone
                    {
                        maParticle[a].mbActive = false;
                    }

                    // The clamp keeps W at no more than 1.
                    if (ra > 255.0f)
                    {
                        ra = 255.0f;
                    }

                    maParticle[a].mColor.W = ra / 255.0f;

                    // mDrawColor is computed even for a particle just killed. The first Render
                    // overload draws this cached colour instead of recomputing it.
                    maParticle[a].mDrawColor = new Color(maParticle[a].mColor);
                    if (!maParticle[a].mbActive)
                    {
                        

                        // A particle killed in this pass goes back to the queue in the same pass,
                        // so the next Add can reuse it.
                        mFreeParticles.Enqueue(maParticle[a]);
                    }
                }
            }
        }

        /// <summary>
        /// The move applies on every later Update, not just once; calling MoveCam(Vector2.Zero)
        /// stops the shifting.
        /// </summary>
        public void MoveCam(Vector2 lCam)
        {
            mCamMove = lCam;
        }


        /// <summary>
        /// Waits for any threaded update, then takes the oldest free particle. The empty-queue path
        /// and the null-entry path both return index 0, which the Add methods activate like any
        /// other slot.
        /// </summary>
        public int GetFreeParticleSlot()
        {
            //Check for updates, wait until our reference copies are in a safe state before we do anything:
            HoldUntilProcessingHasFinished();

            //Queue mode
            if (mFreeParticles.Count > 0)
            {
                PG2DParticle pgp = mFreeParticles.Dequeue();
                if (pgp == null)
                {
                    Console.WriteLine("Error returning particle!");
                    return 0;
                }

                // The slot comes from the index stored in the dequeued particle, so queue order
                // decides which slot is reused.
                mLastParticle = maParticle[pgp.mArrayIndex];
                return pgp.mArrayIndex;
            }

            return 0;
        }
        #endregion

        #region Lock/threading mode stuff

        /// <summary>
        /// Busy-waits on the volatile flag without sleeping. The calling thread keeps spinning
        /// until the worker clears mbUpdateIsProcessing after Update returns.
        /// </summary>
        public void HoldUntilProcessingHasFinished()
        {
            if (mbUpdateIsProcessing)
            {
                //Wait for anything that's running:
                while (mbUpdateIsProcessing)
                {
                }
            }
        }

        #endregion

        /// <summary>
        /// Draws with the caller's blend and sort modes and uses the colour cached by Update. It
        /// culls particles beyond the 512 margin of the primary camera, and also checks the
        /// secondary camera when that test is enabled.
        /// </summary>
        public void Render(SpriteBlendMode lBlend, SpriteSortMode lSort, float lrScale = 1.0f)
        {
            if (mSpriteBatch == null)
            {
                return;
            }

            // Culling frees particles into the queue, so a running threaded update is waited for.
            HoldUntilProcessingHasFinished();

            // The warning does not stop the frame from drawing.
            if (mnUpdates == 0)
            {
                Console.WriteLine("Warning, Particle system rendering but has had no updates - did you forget to call update?");
            }

            //Draw from curated list…
            mSpriteBatch.Begin(lBlend, lSort, SaveStateMode.None);
            PG2DParticle lParticle = null;
            Vector2 lDispPos = Vector2.Zero;

            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                lParticle = maParticle[a];

                // While mrDelay is positive, a delayed particle is neither drawn nor culled.
                if (lParticle.mrDelay > 0)
                {
                    continue;
                }

                bool bRenderThisParticle = true;

                if (lParticle.mbActive)
                {
                    //Bypass rendering if we haven't had a rendering update yet, since we could be
                    //possibly multithreaded and since the timesteps are so small, an update could change 
                    //particle state mid-frame, so just wait
                    if (lParticle.mbHadUpdate)
                    {
                        // Screen position is the particle position plus the camera offset. With
                        // mCamPos at (100, 0), a particle at (-700, 50) lands at (-600, 50),
                        // beyond -512, so it is culled.
                        float poX = lParticle.mPos.X + mCamPos.X;
                        float poY = lParticle.mPos.Y + mCamPos.Y;
                        if (mTestPrimaryCamera)
                        {
                            if (poX < -512 || poY < -512 || poX > mCurrentViewportWidth + 512 || poY > mCurrentViewportHeight + 512)
                            {
                                bool shouldMakeInvisible = false;
                                bRenderThisParticle = false;
                                // A particle off the primary view is never drawn here. It is freed
                                // only if the secondary camera also puts it beyond the margin;
                                // otherwise it stays active for later frames.
                                if (mTestSecondaryCamera)
                                {
                                    poX = lParticle.mPos.X + mSecondaryCamPos.X;
                                    poY = lParticle.mPos.Y + mSecondaryCamPos.Y;
                                    if (poX < -512 || poY < -512 || poX > mCurrentViewportWidth + 512 || poY > mCurrentViewportHeight + 512)
                                    {
                                        shouldMakeInvisible = true;
                                    }
                                }
                                else
                                {
                                    shouldMakeInvisible = true;
                                }

                                if (shouldMakeInvisible)
                                {
                                    lParticle.mbActive = false;
                                    mFreeParticles.Enqueue(lParticle);
                                    continue;
                                }
                            }
                        }
                        if (bRenderThisParticle)
                        {
                            // poX and poY still hold primary-camera coordinates here, because the
                            // secondary values are only computed for particles that are not drawn.
                            lDispPos.X = poX;
                            lDispPos.Y = poY;

                            mSpriteBatch.Draw(
                                  lParticle.mSpriteTexture,
                                  lDispPos,
                                  lParticle.mSourceRectangle,
                                  lParticle.mDrawColor,
                                  lParticle.mrRotation,
                                  lParticle.mSpriteTextureOrigin,
                                  lParticle.mrScale,
                                  SpriteEffects.None,
                                  0
                              );
                        }
                    }
                }
            }

            mSpriteBatch.End();
        }

        /// <summary>
        /// Scaled variant. Positions and sprite scale are multiplied by lrScale before the camera
        /// offset, and alpha, colour and the fade-out kill are recomputed here instead of read from
        /// Update's cached colour. Sorting is always Deferred, and there is no secondary-camera
        /// test.
        /// </summary>
        public void Render(SpriteBlendMode lBlend, float lrScale = 1.0f)
        {
            HoldUntilProcessingHasFinished();
            mSpriteBatch.Begin(lBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            // Scales the stored camera in place; Update overwrites mCamPos with the next camera on
            // each call.
            mCamPos.X *= lrScale;
            mCamPos.Y *= lrScale;

            PG2DParticle lParticle = null;

            Vector2 lDispPos;
            Color lDrawColor;

            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                lParticle = maParticle[a];

                if (lParticle.mrDelay > 0)
                {
                    continue;
                }

                if (lParticle.mbActive)
                {
                    //Bypass rendering if we haven't had a rendering update yet, since we could be
                    //possibly multithreaded and since the timesteps are so small, an update could change 
                    //particle state mid-frame, so just wait
                    if (lParticle.mbHadUpdate)
                    {
                        // Example: with lrScale 0.5, a particle at (400, 200) and a camera of
                        // (100, 0) scaled to (50, 0) give a display position of (250, 100).
                        lDispPos = new Vector2(lParticle.mPos.X, lParticle.mPos.Y);
                        lDispPos.X *= lrScale;
                        lDispPos.Y *= lrScale;
                        lDispPos += mCamPos;

                        // Culling uses the primary camera only and returns the particle to the
                        // queue immediately.
                        if (lDispPos.X < -512 || lDispPos.Y < -512 || lDispPos.X > mCurrentViewportWidth + 512 || lDispPos.Y > mCurrentViewportHeight + 512)
                        {
                            lParticle.mbActive = false;
                            mFreeParticles.Enqueue(lParticle);
                            continue;
                        }

                        // Same alpha rule as Update, but here a zero alpha frees the particle
                        // before it is drawn.
                        float ra = lParticle.mrAlpha + lParticle.mrBaseAlpha;
                        if (ra <= 0) //Kill after alpha is gone
                        {
                            lParticle.mbActive = false;
                            mFreeParticles.Enqueue(lParticle);
                            continue;
                        }

                        if (ra > 255.0f)
                        {
                            ra = 255.0f;
                        }

                        lParticle.mColor.W = ra / 255.0f;

                        lDrawColor = new Color(lParticle.mColor);

                        // Multiplying the sprite scale by lrScale keeps sprite size in step with
                        // the scaled positions.
                        mSpriteBatch.Draw(
                                lParticle.mSpriteTexture,
                                lDispPos,
                                lParticle.mSourceRectangle,
                                lDrawColor,
                                lParticle.mrRotation,
                                lParticle.mSpriteTextureOrigin,
                                lParticle.mrScale * lrScale,
                                SpriteEffects.None,
                                0
                            );
                    }
                }
            }


            mSpriteBatch.End();
        }
        #region Add

        /// <summary>
        /// Each Add method takes a slot, activates it, then sets the colour. The Vector4 is stored
        /// as given, and Update later overwrites its W from the alpha fields.
        /// </summary>
        public int AddParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor)
        {
            int id = GetFreeParticleSlot();
            maParticle[id].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            maParticle[id].mColor = lColor;

            mnLastPart = id;

            return id;
        }

        /// <summary>
        /// Position and momentum get Z = 0 before activation.
        /// </summary>
        public int AddParticle(Vector2 lPos, Vector2 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor)
        {
            int id = GetFreeParticleSlot();
            Vector3 v3Pos = new Vector3(lPos, 0);
            Vector3 v3Mom = new Vector3(lMom, 0);
            maParticle[id].Activate(v3Pos, v3Mom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            maParticle[id].mColor = lColor;

            mnLastPart = id;

            return id;
        }

        /// <summary>
        /// The expanding fields are assigned after Activate, so they override whatever Activate
        /// left in them.
        /// </summary>
        public int AddExpandingParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate)
        {
            int id = GetFreeParticleSlot();
            maParticle[id].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            maParticle[id].mrScaleRate = lrScaleRate;
            maParticle[id].mrMaxScale = lrMaxScale;
            maParticle[id].mrFadeAfter = lrFadeAfter;
            maParticle[id].mColor = lColor;
            mnLastPart = id;
            return id;
        }

        /// <summary>
        /// Rejects any RGB component above 2.0, so a value such as 255 throws while values up to
        /// 2.0 pass; alpha (W) is not checked. SetFaceDirOn runs last, after all fields are set.
        /// </summary>
        public int AddDirectionalExpandingParticle(Vector3 lPos, Vector3 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate)
        {

            if (lColor.X > 2.0f)
            {
                throw new Exception("Pass in colours in normalised 0-1 range!");
            }

            if (lColor.Y > 2.0f)
            {
                throw new Exception("Pass in colours in normalised 0-1 range!");
            }

            if (lColor.Z > 2.0f)
            {
                throw new Exception("Pass in colours in normalised 0-1 range!");
            }

            int id = GetFreeParticleSlot();
            maParticle[id].Activate(lPos, lMom, lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            maParticle[id].mrScaleRate = lrScaleRate;
            maParticle[id].mrMaxScale = lrMaxScale;
            maParticle[id].mrFadeAfter = lrFadeAfter;
            maParticle[id].mColor = lColor;
            maParticle[id].SetFaceDirOn();
            mnLastPart = id;
            return id;
        }

        /// <summary>
        /// Same as the Vector3 version plus lrDelay; Render skips the particle entirely while
        /// mrDelay stays above 0.
        /// </summary>
        public int AddDirectionalExpandingParticle(Vector2 lPos, Vector2 lMom, Texture2D lTexture, bool lbGravity, bool lbFriction, float lrScale, float lrLifeSpan, Vector4 lColor, float lrFadeAfter, float lrMaxScale, float lrScaleRate, float lrDelay = 0.0f)
        {
            if (lColor.X > 2.0f)
            {
                throw new Exception("Pass in colours in normalised 0-1 range!");
            }

            if (lColor.Y > 2.0f)
            {
                throw new Exception("Pass in colours in normalised 0-1 range!");
            }

            if (lColor.Z > 2.0f)
            {
                throw new Exception("Pass in colours in normalised 0-1 range!");
            }

            int id = GetFreeParticleSlot();
            maParticle[id].Activate(new Vector3(lPos, 0), new Vector3(lMom, 0), lbGravity, lbFriction, lrLifeSpan, lTexture, lrScale);
            maParticle[id].mrScaleRate = lrScaleRate;
            maParticle[id].mrMaxScale = lrMaxScale;
            maParticle[id].mrFadeAfter = lrFadeAfter;
            maParticle[id].mColor = lColor;
            maParticle[id].mrDelay = lrDelay;
            maParticle[id].SetFaceDirOn();
            mnLastPart = id;
            return id;
        }
        #endregion

        /// <summary>
        /// Replaces each active particle's momentum with a uniform random vector rather than adding
        /// to it. For example, minX -10, maxX 10 and xPerc 0.25 give X = -5. Z is 0, and mrFriction
        /// is set to 1.0.
        /// </summary>
        public void addRandomForceToAllParticles(float minX, float maxX, float minY, float maxY)
        {
            PG2DParticle ppg = null;
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                ppg = maParticle[a];
                if (ppg.mbActive)
                {
                    float xPerc = (float)mRand.NextDouble();
                    float yPerc = (float)mRand.NextDouble();
                    Vector3 force = new Vector3((minX + (maxX - minX)*xPerc), (minY + (maxY - minY)*yPerc),0.0f);

                    ppg.mMomentum = force;

                    ppg.mrFriction = 1.0f;
                }
            }
        }

        /// <summary>
        /// Only stores the rate on particles active now; particles activated later keep the rate
        /// they are given.
        /// </summary>
        public void ShrinkAllParticles(float lrRate)
        {
            PG2DParticle ppg = null;
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                ppg = maParticle[a];
                if (ppg.mbActive)
                {
                    ppg.mrScaleRate = lrRate;
                }
            }
        }

        /// <summary>
        /// Pushes each active particle directly away from center at a random speed between minVel
        /// and maxVel. A particle at (10, 0) with center (0, 0), minVel 2, maxVel 6 and perc 0.5
        /// gets momentum (4, 0, 1).
        /// </summary>
        public void addRandomExpandingForceToAllParticles(float minVel, float maxVel, Vector2 center)
        {
            PG2DParticle ppg = null;
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                ppg = maParticle[a];
                if (ppg.mbActive)
                {
                    Vector2 particlePos = new Vector2(ppg.mPos.X, ppg.mPos.Y);
                    Vector2 fromCenter = particlePos - center;
                    fromCenter.Normalize();

                    float perc = (float)mRand.NextDouble();

                    float rForceAmt = minVel + (maxVel - minVel) * perc;

                    Vector2 finalForce = fromCenter * rForceAmt;

                    // Z momentum is 1.0 here, unlike the 0 used by addRandomForceToAllParticles.
                    ppg.mMomentum = new Vector3(finalForce,1.0f);
                    ppg.mrFriction = 1.0f;
                }
            }
        }

        /// <summary>
        /// Same direction and speed calculation as the expanding force, but the result goes to
        /// mGravityDir with gravity switched on, and momentum is left unchanged.
        /// </summary>
        public void addRandomExpandingGravityToAllParticles(float minVel, float maxVel, Vector2 center)
        {
            PG2DParticle ppg = null;
            for (int a = 0; a < V_NUM_PARTICLES; a++)
            {
                ppg = maParticle[a];
                if (ppg.mbActive)
                {
                    Vector2 particlePos = new Vector2(ppg.mPos.X, ppg.mPos.Y);
                    Vector2 fromCenter = particlePos - center;
                    fromCenter.Normalize();

                    float perc = (float)mRand.NextDouble();

                    float rForceAmt = minVel + (maxVel - minVel) * perc;

                    Vector2 finalForce = fromCenter * rForceAmt;

                    ppg.mGravityDir = new Vector3(finalForce, 1.0f);
                    ppg.mbGravity = true;          
                    ppg.mrFriction = 1.0f;
                }
            }
        }


        #region Threading
        /// <summary>
        /// Creates the event and thread only once. A second call returns at the event check, so the
        /// "Thread leak" branch is reached only if a thread exists while the event does not. The
        /// Exiting handler aborts the worker, whose loop otherwise blocks in WaitOne.
        /// </summary>
        public void StartRenderThread( Game game )
        {
            // This runs before the early return, so calling again still clears mbQuit.
            mbQuit = false;

            if (ewh == null)
            {
                ewh = new EventWaitHandle(false, EventResetMode.ManualReset);
            }
            else
            {
                return; //Already initialised!
            }

            if (thread == null)
            {
                thread = new System.Threading.Thread(UpdateKickThread);

                game.Exiting += ((sender, e) =>
                                     {
                                         if (thread != null)
                                         {
                                             thread.Abort();
                                         }
                                     });
                thread.Start();
            }
            else
            {
                throw new Exception("Thread leak??");
            }
        }

        /// <summary>
        /// Stores the step and camera for the worker, then signals it and returns without waiting.
        /// Render and GetFreeParticleSlot wait for the pass themselves.
        /// </summary>
        public void UpdateAsync(float lrTimeStep, Vector2 lCamPos)
        {
            if (thread == null)
            {
                throw new Exception("You cannot use multithreaded particles unless you invoke InitWithThreading!");
            }

            mrThreadedUpdateTime = lrTimeStep;
            mThreadedCamPosX = lCamPos.X;
            mThreadedCamPosY = lCamPos.Y;
            ewh.Set();


        }

        /// <summary>
        /// Worker loop: wait for the event, raise the processing flag, run Update with the values
        /// UpdateAsync stored, clear the flag, then reset the event.
        /// </summary>
        void UpdateKickThread()
        {
            thread.SetProcessorAffinity(new int[] { mnThreadAffinity }); //Force Particle thread on to the chosen XBOX 360 HW thread

            do
            {
                ewh.WaitOne(); //Wait for render thread to let us know to poke the updates

                mbUpdateIsProcessing = true;

                Update(mrThreadedUpdateTime, new Vector2(mThreadedCamPosX, mThreadedCamPosY));

                mbUpdateIsProcessing = false;

                // Because the reset comes after the update, a Set that arrives while Update runs
                // is cleared without a pass of its own. The next pass uses whatever step and
                // camera were last stored.
                ewh.Reset();

            } while (!mbQuit);

        }

        #endregion

    }

}
