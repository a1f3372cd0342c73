using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace BasicXNAProject
{
    /// <summary>
    /// Two-pass separable Gaussian blur and a bloom pass, each drawn into render targets the size
    /// of the back buffer.
    /// </summary>
    public class BloomAndBlur
    {
        Game1 mGame;

        //Blur
        Texture2D mHorizontalBlur;
        /// <summary>
        /// Every target matches the back buffer's size, format and multisampling so sources can be
        /// drawn at Vector2.Zero with no scaling.
        /// </summary>
        RenderTarget2D mHorizontalBlurTarget;
        public Texture2D mBothBlur;
        RenderTarget2D mBothBlurTarget;
        //Bloom
        Texture2D mBloomTex;
        RenderTarget2D mBloomTarget;

        /// <summary>
        /// Passed to the bloom shader's xTime parameter.
        /// </summary>
        float mBlurAmount = 0.002f;
        /// <summary>
        /// Used as theta in ComputeGaussian; larger values widen the curve and spread weight to
        /// outer taps.
        /// </summary>
        public float mrBlurAmount = 1;

        public BloomAndBlur(Game1 lGame)
        {
            mGame = lGame;

            //Blur
            mBloomTex = new Texture2D(mGame.mGraphics.GraphicsDevice, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                            mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight);
            mBloomTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight,
                                               false,
                                                mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                                                DepthFormat.None);

            mHorizontalBlur = new Texture2D(mGame.mGraphics.GraphicsDevice, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                            mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight);
            mHorizontalBlurTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight,
                                               false,
                                                mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                                                DepthFormat.None);

            mBothBlur = new Texture2D(mGame.mGraphics.GraphicsDevice, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                            mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight);
            mBothBlurTarget = new RenderTarget2D(mGame.mGraphics.GraphicsDevice, mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferWidth,
                                                mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferHeight,
                                               false,
                                                mGame.mGraphics.GraphicsDevice.PresentationParameters.BackBufferFormat,
                                                DepthFormat.None);
        }

        public void ApplyBlur(Texture2D lSource)
        {
            // Horizontal pass first; its output feeds the vertical pass, so the order must hold.
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mHorizontalBlurTarget);

            // One texel in x, so the offsets step in whole texels.
            SetBlurEffectParameters(1.0f / (float)(mHorizontalBlur.Width), 0);

            // Immediate sort mode makes the sprite draw while the shader pass is active; deferred
            // sorting would draw after the pass ended.
            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();
            mGame.mSpriteBatch.Draw(lSource, Vector2.Zero, Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            // The target must be swapped before GetTexture can read the previous one, so this line
            // comes first.
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mBothBlurTarget);
            mHorizontalBlur = mHorizontalBlurTarget.GetTexture();
            SetBlurEffectParameters(0, 1.0f / (float)(mHorizontalBlur.Height));

            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();
            mGame.mSpriteBatch.Draw(mHorizontalBlur, Vector2.Zero, Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            // Restoring the back buffer releases mBothBlurTarget so its texture can be read.
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);
            mBothBlur = mBothBlurTarget.GetTexture();
        }

        /// <summary>
        /// Runs the bloom shader over the source into mBloomTarget, then blurs that result into
        /// mBothBlur.
        /// </summary>
        public void ApplyMedianCut(Texture2D lSource)
        {
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mBloomTarget);
            // Cleared to black so areas the shader leaves untouched add no light.
            mGame.mGraphics.GraphicsDevice.Clear(Color.Black);
            mGame.mRenderObjects.mBloomShader.Parameters["xTime"].SetValue(mBlurAmount);
            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            mGame.mRenderObjects.mBloomShader.Begin();
            mGame.mRenderObjects.mBloomShader.CurrentTechnique.Passes[0].Begin();
            mGame.mSpriteBatch.Draw(lSource, Vector2.Zero, Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mBloomShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mBloomShader.End();

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);
            mBloomTex = mBloomTarget.GetTexture();
            DoBloom();
        }

        //How strong the blur is
        private void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;
            weightsParameter = mGame.mRenderObjects.mGaussianBlurShader.Parameters["SampleWeights"];
            offsetsParameter = mGame.mRenderObjects.mGaussianBlurShader.Parameters["SampleOffsets"];
            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;
            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];
            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);
            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];
            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);
                // With an odd sample count such as 15, seven pairs fill indices 1 to 14; an even
                // count would write one past the end.
                sampleWeights[i * 2 + 1] =
                sampleWeights[i * 2 + 2] = weight;
                totalWeights += weight * 2;
                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;
                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }
            //Used to normalize sample weights so that they sum up to 1.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Normalising keeps overall brightness unchanged whatever mrBlurAmount is.
                sampleWeights[i] /= totalWeights;
            }
            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Gaussian weight at distance n; only the ratios matter, since the weights are normalised
        /// afterwards.
        /// </summary>
        float ComputeGaussian(float n)
        {
            float theta = mrBlurAmount;
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }

        private void DoBloom()
        {
            //Blur it
            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mHorizontalBlurTarget);

            // Reuses the blur targets, so DoBloom overwrites any mBothBlur result from ApplyBlur.
            SetBlurEffectParameters(1.0f / (float)(mHorizontalBlur.Width), 0);

            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();
            mGame.mSpriteBatch.Draw(mBloomTex, Vector2.Zero, Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, mBothBlurTarget);
            mHorizontalBlur = mHorizontalBlurTarget.GetTexture();
            SetBlurEffectParameters(0, 1.0f / (float)(mHorizontalBlur.Height));

            mGame.mSpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            mGame.mRenderObjects.mGaussianBlurShader.Begin();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].Begin();
            mGame.mSpriteBatch.Draw(mHorizontalBlur, Vector2.Zero, Color.White);
            mGame.mSpriteBatch.End();
            mGame.mRenderObjects.mGaussianBlurShader.CurrentTechnique.Passes[0].End();
            mGame.mRenderObjects.mGaussianBlurShader.End();

            mGame.mGraphics.GraphicsDevice.SetRenderTarget(0, null);
            mBothBlur = mBothBlurTarget.GetTexture();
        }
    }
}
