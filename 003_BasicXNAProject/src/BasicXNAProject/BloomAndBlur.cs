/*
 * Runs full-screen post effects at a quarter of the back-buffer size: a separable Gaussian blur, a
 * bloom pass followed by that blur, and a threshold pass driven by mrMedianCutValue. Each pass
 * renders into a RenderTarget2D, restores the back buffer, and stores the target's texture in the
 * matching public Texture2D field for the caller to draw. ApplyBlur and ApplyBloom write through
 * the same horizontal and vertical targets, so mBothBlur holds the output of whichever ran last.
 * SetBlurEffectParameters refills the blur shader's weights before each blur pass.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BasicXNAProject
{
    public class BloomAndBlur
    {
        /// <summary>
        /// Passed to the bloom shader as its xTime parameter on every ApplyBloom call.
        /// </summary>
        float mBlurAmount = 0.002f;
        /// <summary>
        /// Sent to the mMedianCut effect as BloomThreshold each time DoMedianCut runs.
        /// </summary>
        public float mrMedianCutValue = 0.6f;
        /// <summary>
        /// Spread of the Gaussian used for the blur weights; larger values flatten the weights and
        /// widen the blur.
        /// </summary>
        public float mrBlurAmount = 1f;

        Game1 mGame;
        public Texture2D mHorizontalBlur;
        RenderTarget2D mHorizontalBlurTarget;
        public Texture2D mBothBlur;
        RenderTarget2D mBothBlurTarget;
        public Texture2D mMedianCutTexture;
        RenderTarget2D mMedianCutTarget;
        public Texture2D mBloomTex;
        RenderTarget2D mBloomTarget;
        public Texture2D mFadeBlur;
        public RenderTarget2D mFadeBlurTarget;
        public int mnWidth;
        public int mnHeight;

        public BloomAndBlur(Game1 lGame)
        {
            mGame = lGame;
            // A divisor of 4 shrinks every target, so a 1280×720 back buffer gives 320×180, with
            // integer division dropping any remainder. The Texture2D fields start as blank
            // textures of this size until a pass replaces them.
            int iDivisor = 4;
            mnWidth = mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
            mnHeight = mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
            mnWidth /= iDivisor;
            mnHeight /= iDivisor;
            mBloomTex = new Texture2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight);
            // Targets keep the back-buffer format and multisample count and carry no depth buffer.
            mBloomTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight, false, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None, mGame.mGraphics.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            mHorizontalBlur = new Texture2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight);
            mHorizontalBlurTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight, false, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None, mGame.mGraphics.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            mBothBlur = new Texture2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight);
            mBothBlurTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight, false, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None, mGame.mGraphics.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            mFadeBlur = new Texture2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight);
            mFadeBlurTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight, false, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None, mGame.mGraphics.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
            mMedianCutTexture = new Texture2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight);
            mMedianCutTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mnWidth, mnHeight, false, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.None, mGame.mGraphics.GraphicsDevice.PresentationParameters.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }

        /// <summary>
        /// Blurs lSource in two separable passes, horizontal into mHorizontalBlurTarget and then
        /// vertical into mBothBlurTarget, leaving the result in mBothBlur. Drawing into an
        /// mnWidth×mnHeight rectangle also scales the source down to target size.
        /// </summary>
        public void ApplyBlur(Texture2D lSource)
        {
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mHorizontalBlurTarget);
            // Additive blending adds onto what the target holds, so it is cleared first.
            mGame.mGraphics.GraphicsDevice.Clear(Color.Black);
            // One texel step across the target's width; mHorizontalBlur matches the target size,
            // so a 320-wide target gives a step of 1/320.
            SetBlurEffectParameters(1.0f / (float)(mHorizontalBlur.Width), 0);
            mGame.mSpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();

            mGame.mSpriteBatch.Draw(lSource, new Rectangle(0, 0, mnWidth, mnHeight), Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            // Pass 2: draw from mHorizontalBlurTarget into mBothBlurTarget,
            // using a shader that applies a vertical gaussian blur filter.

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mBothBlurTarget);
            mGame.mGraphics.GraphicsDevice.Clear(Color.Black);
            // Switching to the next target resolves the horizontal pass, so its texture is fetched
            // only now, before the vertical pass samples it.
            mHorizontalBlur = mHorizontalBlurTarget.GetTexture();
            SetBlurEffectParameters(0, 1.0f / (float)(mHorizontalBlur.Height));
            mGame.mSpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();

            mGame.mSpriteBatch.Draw(mHorizontalBlur, new Rectangle(0, 0, mnWidth, mnHeight), Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            // Restoring the back buffer resolves mBothBlurTarget, so GetTexture can return the
            // finished blur.
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);

            mBothBlur = mBothBlurTarget.GetTexture();
        }
        /// <summary>
        /// Runs the bloom shader over lSource with blending off, so the output replaces the cleared
        /// target rather than adding to it. DoBloom then blurs that result, leaving the final image
        /// in mBothBlur and the unblurred one in mBloomTex.
        /// </summary>
        public void ApplyBloom(Texture2D lSource)
        {
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mBloomTarget);
            mGame.mGraphics.GraphicsDevice.Clear(Color.Black);
            mGame.mRenderObjects.mBloomShader.Parameters["xTime"].SetValue(mBlurAmount);
            mGame.mSpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

            // Apply the Bloom shader
            mGame.mRenderObjects.mBloomShader.Begin();
            mGame.mRenderObjects.mBloomShader.CurrentTechnique.Passes[0].Begin();

            mGame.mSpriteBatch.Draw(lSource, new Rectangle(0, 0, mnWidth, mnHeight), Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mBloomShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mBloomShader.End();

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);

            mBloomTex = mBloomTarget.GetTexture();
            DoBloom();

        }

        /// <summary>
        /// Fills the blur shader's weight and offset arrays for one direction; dx and dy give the
        /// per-texel step, and the other axis is 0. Slot 0 is the centre tap, and each following
        /// pair holds mirrored taps at ±(2i + 1.5) steps, so a 15-sample array gets offsets 1.5,
        /// 3.5 … 13.5 on each side.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = mGame.mRenderObjects.mGaussianBlurShader.Parameters["SampleWeights"];
            offsetsParameter = mGame.mRenderObjects.mGaussianBlurShader.Parameters["SampleOffsets"];

            // The tap count comes from the length of the shader's SampleWeights array, so it
            // follows the effect file.
            int sampleCount = weightsParameter.Elements.Count;

            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            float totalWeights = sampleWeights[0];
            for (int i = 0; i < sampleCount / 2; i++)
            {
                float weight = ComputeGaussian(i + 1);
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;
                float sampleOffset = i * 2 + 1.5f;
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // The division also cancels ComputeGaussian's constant factor, so only the
                // relative falloff set by mrBlurAmount matters.
                sampleWeights[i] /= totalWeights;
            }
            // Tell the effect about our new weighting values.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// With mrBlurAmount at 1, the raw weights are about 0.399 at n 0, 0.242 at n 1 and 0.054
        /// at n 2; n counts tap pairs, not texels.
        /// </summary>
        float ComputeGaussian(float n)
        {
            float theta = mrBlurAmount;
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
        /// <summary>
        /// Same two blur passes as ApplyBlur but fed from mBloomTex, so its result depends on
        /// ApplyBloom having just filled that texture.
        /// </summary>
        private void DoBloom()
        {
            // Pass 1: draw from mBloomTex into mHorizontalBlurTarget, using a shader to
            // apply horizontal gaussian blur filter.
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mHorizontalBlurTarget);
            mGame.mGraphics.GraphicsDevice.Clear(Color.Black);
            SetBlurEffectParameters(1.0f / (float)(mHorizontalBlur.Width), 0);
            mGame.mSpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            // Apply the Gaussian Blur shader
            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();

            mGame.mSpriteBatch.Draw(mBloomTex, new Rectangle(0, 0, mnWidth, mnHeight), Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            // Pass 2: draw from mHorizontalBlurTarget into mBothBlurTarget,
            // using a shader that applies a vertical gaussian blur filter.

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mBothBlurTarget);
            mGame.mGraphics.GraphicsDevice.Clear(Color.Black);
            mHorizontalBlur = mHorizontalBlurTarget.GetTexture();
            SetBlurEffectParameters(0, 1.0f / (float)(mHorizontalBlur.Height));
            mGame.mSpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);

            // Apply the Gaussian Blur shader
            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();

            mGame.mSpriteBatch.Draw(mHorizontalBlur, new Rectangle(0, 0, mnWidth, mnHeight), Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);

            mBothBlur = mBothBlurTarget.GetTexture();
        }

        /// <summary>
        /// Draws lSource through the mMedianCut effect into a quarter-size target with blending off
        /// and stores the result in mMedianCutTexture. Nothing here chains it to the blur or bloom
        /// passes; the caller chooses what to feed it and where its output goes.
        /// </summary>
        public void DoMedianCut(Texture2D lSource)
        {
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mMedianCutTarget);
            mGame.GraphicsDevice.Clear(Color.Black);
            mGame.mSpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            mGame.mRenderObjects.mMedianCut.Parameters["BloomThreshold"].SetValue(mrMedianCutValue);
            mGame.mRenderObjects.mMedianCut.Begin();
            mGame.mRenderObjects.mMedianCut.CurrentTechnique.Passes[0].Begin();
            mGame.mSpriteBatch.Draw(lSource, new Rectangle(0, 0, mnWidth, mnHeight), Color.White);

            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mMedianCut.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mMedianCut.End();
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);
            mMedianCutTexture = mMedianCutTarget.GetTexture();

        }
    }
}
