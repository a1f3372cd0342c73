/*
 * Ties a texture to a Farseer physics body: GeneratePart builds a polygon body and geometry in the
 * game's physics world from the texture's pixel data, and Render draws the texture at the body's
 * position and rotation relative to a camera. Render also works out a stereo pan and a volume
 * attenuation from the part's screen position, even when automatic drawing is off. Dispose
 * releases the body and geometry and clears both references.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Dynamics;

namespace BasicXNAProject
{
	public class BasicPart {
		public enum eBasicType {
			Unassigned,
			Ground,
			Player,
		};
		int mnUpdates;
		public Vector2 mOrigin;
		public Body mBody;
		public Geom mGeom;
		public Texture2D mTexture;
		public Game1 mGame;
		public bool mbAutoRender;
		public Color mCol;
		/// <summary>
		/// Lowered by the step on every Update with no floor, so it can go negative.
		/// </summary>
		public float mrDamper;
		public float mrPan;
		public float mrVolAtten;
		public eBasicType meType;
		public bool mbReadyForDeletion;
		
		public BasicPart(Game1 lGame) {
			mGame = lGame;
			mnUpdates = 0;
			mbAutoRender = true;
		}
		
		public void GeneratePart(Texture2D polygonTexture) {
			mnUpdates = 0;
			
			// One uint per pixel, which is the layout CreatePolygon is given along with the width
			// and height.
			uint[] data = new uint[polygonTexture.Width * polygonTexture.Height];
			polygonTexture.GetData(data);
			
			Vertices collisionVertices = Vertices.CreatePolygon(data, polygonTexture.Width, polygonTexture.Height);
			collisionVertices.SubDivideEdges(32f);
	        // The centroid becomes the sprite origin, so the texture rotates about the same point
	        // as the body.
	        mOrigin = collisionVertices.GetCentroid();
	        mBody = BodyFactory.Instance.CreatePolygonBody(mGame.mPhysics, collisionVertices, 5f);
	        mGeom = GeomFactory.Instance.CreatePolygonGeom(mGame.mPhysics, mBody, collisionVertices, 0f);
			
			mTexture = polygonTexture;
			mCol = Color.White;
		}
		
		/// <summary>
		/// Needs GeneratePart to have run; unlike Render it does not check mBody for null.
		/// </summary>
		public void RenderSpecificCol(Vector2 lCameraPos, float lrScale, Color lCol) {
			Vector2 lBodyPos = mBody.Position - lCameraPos;
			mGame.mSpriteBatch.Draw(mTexture, lBodyPos*lrScale, null, lCol, mBody.Rotation, mOrigin, lrScale, SpriteEffects.None, 0);
		}
		
		public void Render(Vector2 lCameraPos, float lrScale) {
			if (mBody == null) {
				return;
			}
			Vector2 lBodyPos = mBody.Position - lCameraPos;

            // Pan is the screen X divided by 1280, clamped to 0..1; a body 320 units right of the
            // camera at scale 1 gives 0.25.
            mrPan = lBodyPos.X * lrScale;
            mrPan /= 1280.0f;
            if (mrPan < 0.0f)
            {
                mrPan = 0.0f;
            }
            if (mrPan > 1.0f)
            {
                mrPan = 1.0f;
            }
            Vector2 lArmPos = Vector2.Zero;
            // Offset from the screen point (640, 360); attenuation is 1 there, 0.5 at 640 away and
            // below 0 beyond 1280, since it is not clamped.
            lArmPos.X = 640.0f - lBodyPos.X * lrScale;
            lArmPos.Y = 360.0f - lBodyPos.Y * lrScale;
            mrVolAtten = 1.0f - (lArmPos.Length() / 1280.0f);
			
			// Pan and attenuation are set before this return, so they stay current for parts that
			// are not drawn.
			if (!mbAutoRender) {
				return;
			}
			
			mGame.mSpriteBatch.Draw(mTexture, lBodyPos*lrScale, null, mCol, mBody.Rotation, mOrigin, lrScale, SpriteEffects.None, 0);
		}
		
		public void Update(float lrStep) {
			mnUpdates++;
			mrDamper -= lrStep;
		}
		
		public void Dispose() {
			if (mBody != null) {
				mBody.Dispose();
			}
			if (mGeom != null) {
				mGeom.Dispose();
			}
			
			mBody = null;
			mGeom = null;
		}
	}
}
