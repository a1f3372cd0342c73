/*
 * Loads named sprite-sheet animations from an XML description and plays them back as sprites that
 * step frame by frame, with an optional fading trail. AnimationData.Load fills a shared texture
 * and an ordered list of Animation records. Each AnimatedSprite holds an index into that list plus
 * its own frame and timer, so Load must run before any sprite is drawn or updated. Update advances
 * frames by elapsed time, and Draw picks the current frame's source rectangle and records trail
 * snapshots. DrawAdditive then replays those snapshots with rising alpha.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace BasicXNAProject
{
    /// <summary>
    /// One clip on the sheet: mNumFrames cells of mSize pixels laid left to right from mTopLeft,
    /// each shown for mFrameDuration in the same units AnimatedSprite.Update receives.
    /// </summary>
    public class Animation
    {
        public int mNumFrames;
        public bool mLoop;
        public float mFrameDuration;
        public Vector2 mTopLeft;
        public Vector2 mSize;
        public string mName;
        public Animation()
        {
            
        }
    }
    /// <summary>
    /// Snapshot of one drawn frame: its source cell, its world position (camera not subtracted) and
    /// its facing, kept so the trail can be redrawn on later frames.
    /// </summary>
    public class MotionBlurFrame
    {
        public Rectangle mRectangle;
        public Vector2 mPosition;
        public bool mFlipHorizontal;
        public MotionBlurFrame()
        {

        }
    }
    /// <summary>
    /// Owns the sprite sheet and animation list that any AnimatedSprite built on it shares; the
    /// list stays empty until Load runs.
    /// </summary>
    public class AnimationData
    {
        public Texture2D mSpriteSheet;
        public List<Animation> mAnimations;
        public string mFolderName;
        Game1 mGame;
        public AnimationData(Game1 game, string folderName)
        {        
            mAnimations = new List<Animation>();
            mFolderName = folderName;
            mGame = game;
        }
        /// <summary>
        /// Parses the XML as a flat stream: each Animation element appends a new record, and every
        /// recognised field element after it writes into the last appended record, so element order
        /// in the file decides which clip a value lands in. Integer fields are read as int and
        /// widened into the float vectors.
        /// </summary>
        public void Load()
        {
            mSpriteSheet = mGame.Content.Load<Texture2D>(mFolderName + "//SpriteSheet");
            // Reads from the Content folder relative to the working directory, not through the
            // content pipeline.
            // The reader and its file close when Load returns or throws.
            using XmlTextReader xmlReader = new XmlTextReader("Content//"+mFolderName+"//Animdata.xml");
            // External DTDs or entities referenced by the file are not fetched.
            xmlReader.XmlResolver = null;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Animation")
                {
                    mAnimations.Add(new Animation());                  
                }
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "name")
                { 
                    mAnimations[mAnimations.Count()-1].mName =xmlReader.ReadElementContentAsString();
                }
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "numFrames")
                {
                    mAnimations[mAnimations.Count() - 1].mNumFrames = xmlReader.ReadElementContentAsInt();
                } 
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "loop")
                {
                    mAnimations[mAnimations.Count() - 1].mLoop = xmlReader.ReadElementContentAsBoolean();
                }
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "frameDuration")
                {
                    mAnimations[mAnimations.Count() - 1].mFrameDuration = xmlReader.ReadElementContentAsFloat();
                }
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "topLeftX")
                {
                    mAnimations[mAnimations.Count() - 1].mTopLeft.X = xmlReader.ReadElementContentAsInt();
                }
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "topLeftY")
                {
                    mAnimations[mAnimations.Count() - 1].mTopLeft.Y = xmlReader.ReadElementContentAsInt();
                }
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "sizeX")
                {
                    mAnimations[mAnimations.Count() - 1].mSize.X = xmlReader.ReadElementContentAsInt();
                } 
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "sizeY")
                {
                    mAnimations[mAnimations.Count() - 1].mSize.Y = xmlReader.ReadElementContentAsInt();
                }                    
            }
        }
    }

    /// <summary>
    /// Playback state for one on-screen sprite; several sprites can share one AnimationData while
    /// keeping their own frame, timer and trail.
    /// </summary>
    public class AnimatedSprite
    {
        private Game1 mGame;
        private AnimationData mAnimData;
        private int mCurrentAnimation;
        private int mCurrentFrame;
        private float mTimer;
        /// <summary>
        /// Oldest snapshot first; Draw caps it at mMaxMotionBlurFrames (60), and DrawAdditive fades
        /// entries by their index, so the order matters.
        /// </summary>
        private List<MotionBlurFrame> mMotionBlur;
        private int mMaxMotionBlurFrames;
        public bool mMotionBlurEnabled;
        public bool mFlipHorizontal;
        public AnimatedSprite(Game1 game, AnimationData animationData)
        {
            mGame = game;
            mAnimData = animationData;
            mCurrentFrame = 0;
            mMaxMotionBlurFrames = 60;
            mMotionBlurEnabled = false;
            mMotionBlur = new List<MotionBlurFrame>();
        }

        /// <summary>
        /// Redraws the trail oldest to newest with alpha 50 × index / 60, truncated to a byte:
        /// index 0 is fully transparent, index 30 gets 25 and index 59 gets 49. The blend state
        /// comes from whatever Begin the caller issued on mSpriteBatch.
        /// </summary>
        public void DrawAdditive(Vector2 position, Vector2 cameraPosition)
        {
            int frameCount = 0;
            foreach (MotionBlurFrame frame in mMotionBlur)
            {
                Color motionBlurColor = Color.White;
                motionBlurColor.A= ((byte)(50f * ((float)frameCount / (float)mMaxMotionBlurFrames)));

                Vector2 drawPosition = frame.mPosition - cameraPosition;
                if (frame.mFlipHorizontal)
                {
                    mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, drawPosition, frame.mRectangle, motionBlurColor, 0f, new Vector2(), 1, SpriteEffects.FlipHorizontally, 0f);
                }
                else
                {
                    mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, drawPosition, frame.mRectangle, motionBlurColor);
                }
                frameCount++;
            }
        }
        /// <summary>
        /// Frame cells run left to right from mTopLeft: with mTopLeft (0, 64), mSize (32, 32) and
        /// frame 3, the source is X 96, Y 64, 32×32. After drawing, the trail is updated using the
        /// world position, not the camera-relative one.
        /// </summary>
        public void Draw(Vector2 position, Vector2 cameraPosition)
        {
            Animation currentAnimation = mAnimData.mAnimations[mCurrentAnimation];
            Rectangle sourceRect = new Rectangle();
            sourceRect.Width = (int)currentAnimation.mSize.X;
            sourceRect.Height = (int)currentAnimation.mSize.Y;
            sourceRect.X = (int)(currentAnimation.mTopLeft.X + (currentAnimation.mSize.X * (float)mCurrentFrame));
            sourceRect.Y = (int)currentAnimation.mTopLeft.Y;
            Vector2 drawPosition = position - cameraPosition;
            if (mFlipHorizontal)
            {
                mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, drawPosition, sourceRect, Color.White, 0f, new Vector2(), 1, SpriteEffects.FlipHorizontally, 0f);
            }
            else
            {
                mGame.mSpriteBatch.Draw(mAnimData.mSpriteSheet, drawPosition, sourceRect, Color.White);
            }

            if (mMotionBlurEnabled)
            {
                // If neither the cell nor the position changed since the last snapshot, the oldest
                // entry is dropped instead of a duplicate being added, so the trail shrinks away
                // while the sprite stands still.
                if (mMotionBlur.Count() > 0 && mMotionBlur[mMotionBlur.Count() - 1].mRectangle == sourceRect && mMotionBlur[mMotionBlur.Count() - 1].mPosition == position)
                {
                    mMotionBlur.RemoveAt(0);
                }
                else
                {
                    MotionBlurFrame newMotionBlurFrame = new MotionBlurFrame();
                    newMotionBlurFrame.mFlipHorizontal = mFlipHorizontal;
                    newMotionBlurFrame.mRectangle = sourceRect;
                    newMotionBlurFrame.mPosition = position;
                    mMotionBlur.Add(newMotionBlurFrame);
                    if (mMotionBlur.Count() > mMaxMotionBlurFrames)
                    {
                        mMotionBlur.RemoveAt(0);
                    }
                }
            }
            else
            {
                // With the trail off, one entry is dropped per draw, so an existing trail fades
                // out over successive frames instead of vanishing at once.
                if (mMotionBlur.Count() > 0)
                {
                    mMotionBlur.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// Leftover time carries into the next frame because it is subtracted, not zeroed. At most
        /// one frame advances per call: with mFrameDuration 0.1 and a 0.25 step, the timer drops to
        /// 0.15 and the next call advances again. A non-looping clip holds on its last frame.
        /// </summary>
        public void Update(float timeStep)
        {
            mTimer += timeStep;
            Animation currentAnimation = mAnimData.mAnimations[mCurrentAnimation];
            if (mTimer >= currentAnimation.mFrameDuration)
            {
                mTimer -= currentAnimation.mFrameDuration;
                mCurrentFrame++;
                if (mCurrentFrame >= currentAnimation.mNumFrames)
                {
                    if (currentAnimation.mLoop)
                    {
                        mCurrentFrame = 0;
                    }
                    else
                    {
                        mCurrentFrame = currentAnimation.mNumFrames - 1;
                    }                    
                }
            }
        }
        /// <summary>
        /// Asking for the clip already playing does nothing, so calling this every update does not
        /// restart it. Otherwise frame and timer reset to 0 on a match; an unknown name leaves
        /// everything unchanged, and a duplicated name selects the last match.
        /// </summary>
        public void setAnimation(string animationName)
        {
            if (animationName != mAnimData.mAnimations[mCurrentAnimation].mName)
            {
                int count = 0;
                foreach (Animation animation in mAnimData.mAnimations)
                {
                    if (animation.mName == animationName)
                    {
                        mCurrentAnimation = count;
                        mCurrentFrame = 0;
                        mTimer = 0f;
                    }
                    count++;
                }
            }
        }
    }
}
