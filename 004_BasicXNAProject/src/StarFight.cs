/*
 * AvatarData holds one AvatarAnimation for each preset number from 0 to 29. Runway only keeps the
 * game it was given, and its Render and Update do no work.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace BasicXNAProject
{
    public class AvatarData
    {
        public AvatarAnimation[] avatarAnimations = new AvatarAnimation[30];

        public AvatarData()
        {
            // Each loop index is cast to AvatarAnimationPreset, so array slot i holds preset value
            // i.
            for (int i = 0; i < 30; i++)
            {
                avatarAnimations[i] = new AvatarAnimation((AvatarAnimationPreset)i);
            }
        }
    }

    public class Runway
    {
        Game1 mGame;

        public Runway(Game1 lGame)
        {
            mGame = lGame;
        }

        public void Render()
        {

        }

        public void Update(float lrStep)
        {

        }
    }
}
