/*
 * Floating text that drifts at a constant velocity, fades in and then out over its lifetime, and
 * is drawn with a shadow through Game1 in a font picked when it is created.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BasicXNAProject
{
	public class FancyText {
		
		Game1 mGame;
		
		Vector2 mPos;
		Vector2 mVel;
		float mrScale;
		string mString;
		Color mCol;
		public bool mInFrontOfAvatars;
		
		SpriteFont mFont;
		
		public float mrTime;
    	public float mrStartTime;
		public float mrLerp;
		
		public FancyText(Game1 lGame, Vector2 lPos, Vector2 lVel, float lrScale, string lString, float lrTime, bool inFront) {
			mInFrontOfAvatars = inFront;
			
			mGame = lGame;
			mPos = lPos;
			mVel = lVel;
			mrScale = lrScale;
			mString = lString;
			mCol = Color.White;
			
			mrTime = lrTime;
			mrStartTime = mrTime;
			
			mFont = mGame.mRenderObjects.getNextWritingFont();
			// A zero lifetime is rejected because Update divides by mrStartTime.
			if (mrTime == 0.0f) {
				throw new Exception("!");
			}
		}
		
		public void Update(float lrStep) {
			mPos += mVel*lrStep;
			
			mrTime -= lrStep;
			
			// Lerp falls from 1 to 0, and alpha is twice that, folded back down above 1. At lerp
			// 0.75, 1.5 becomes 0.5; at lerp 0.25 alpha is also 0.5. So the text peaks at the
			// halfway point.
			mrLerp = mrTime/mrStartTime;
			float lrAlpha = mrLerp*2.0f;
			if (lrAlpha > 1.0f) {
				lrAlpha = 1.0f - (lrAlpha-1.0f);
			}
			
			mCol.A = (byte)((lrAlpha)*255.0f);
		}
		
		public void Render() {
            mGame.DrawStringWithShadow(mFont, mPos, mString, mCol, mrScale);
		}
	}
}
