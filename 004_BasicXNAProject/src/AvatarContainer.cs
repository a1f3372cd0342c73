/*
 * Wraps one avatar: a description and renderer that can be swapped at runtime, a blended animation
 * fed from the clips in an AvatarData, and a position and Y rotation that become the renderer's
 * world matrix. Each frame the game calls Update to push world, view and projection from Game1's
 * render properties, Blend to advance the animation, and then Render3d to draw with the
 * animation's bone transforms and expression. Update, SetColour and Render3d do nothing until
 * SetRandomAvatar or SetAvatarDescription has built a renderer. AddShadow registers a quad around
 * the position with the game's shadow manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using BasicXNAProject;

namespace BasicXNAProject
{
    /// <summary>
    /// Holds, animates and renders a single avatar
    /// </summary>
    public class AvatarContainer
    {
        
        private AvatarDescription avatarDescription;
        /// <summary>
        /// Stays null until a description is set; every method that touches it checks for null
        /// first.
        /// </summary>
        public AvatarRenderer avatarRenderer;
        private AvatarBlendedAnimation currentAvatarAnimation;
        
        /// <summary>
        /// World-space position, used both for the world matrix and for the shadow quad.
        /// </summary>
        private Vector3 mPos;
        private List<Matrix> bonesWorldSpace;
        private Game1 mGame;
        private AvatarData mAvatarData;
        /// <summary>
        /// Gates only Render3d; Update still refreshes the transforms while this is false.
        /// </summary>
        public bool mbShouldRender;
        /// <summary>
        /// Yaw in radians, applied before translation so the avatar turns about its own vertical
        /// axis.
        /// </summary>
        public float mrRot;

        public AvatarContainer(Game1 lGame, AvatarData lAvatarData)
        {
            mAvatarData = lAvatarData;
            // The AvatarData is needed at once because the constructor reads its first clip.
            if (mAvatarData == null)
            {
                throw new Exception("!");
            }
            mGame = lGame;
            mbShouldRender = true;

            // Starts on clip 0, so avatarAnimations must hold at least one clip.
            currentAvatarAnimation = new AvatarBlendedAnimation(mAvatarData.avatarAnimations[0]);
        }

        public void SetPos(Vector3 lPos)
        {
            mPos = lPos;
        }
        public Vector3 GetPos()
        {
            return mPos;
        }

        public void SetRandomAvatar()
        {
            // Each call rolls a new random description.
            avatarDescription = AvatarDescription.CreateRandom();
            // The old renderer is disposed and a new one always built from the fresh description.
            if (avatarRenderer != null)
                avatarRenderer.Dispose();
            avatarRenderer = null;
            if (avatarRenderer == null)
            {
                avatarRenderer = new AvatarRenderer(avatarDescription);
            }
        }

        public void SetAvatarDescription(AvatarDescription lDesc)
        {
            avatarDescription = lDesc;
            if (avatarRenderer != null)
                avatarRenderer.Dispose();
            avatarRenderer = null;
            // Passing null leaves no renderer, which turns Update, SetColour and Render3d into
            // no-ops.
            if (avatarRenderer == null && lDesc != null)
            {
                avatarRenderer = new AvatarRenderer(avatarDescription);
            }
        }

        public void ResetAnimation(int lnIndex)
        {
            // Rewinds the clip stored in AvatarData, not the blended animation, so any container
            // sharing this AvatarData sees the reset.
            mAvatarData.avatarAnimations[lnIndex].CurrentPosition = TimeSpan.Zero;
        }
        public void SetAnimation(int lnIndex)
        {
            currentAvatarAnimation.Play(mAvatarData.avatarAnimations[lnIndex]);
        }
        public void PlayAnimationOnce(int lnIndex)
        {
            currentAvatarAnimation.PlayOnce(mAvatarData.avatarAnimations[lnIndex]);
        }

        /// <summary>
        /// Update the avatar's world, view and projection transforms
        /// </summary>
        public void Update(float timeStep)
        {
            if (avatarRenderer == null)
            {
                return;
            }
            // Rotation then translation; a scale of 1 is the identity. With mrRot = π/2 and mPos =
            // (2,0,0) the avatar is turned a quarter turn and then moved two units along X.
            avatarRenderer.World = Matrix.CreateRotationY(mrRot) * Matrix.CreateTranslation(mPos) * Matrix.CreateScale(1.0f);
            avatarRenderer.View = mGame.mRenderProperties.mView;
            avatarRenderer.Projection = mGame.mRenderProperties.mProjection;
        }

        public void Blend(TimeSpan timeSpan)
        {
            // Update the avatar's animation.
            currentAvatarAnimation.Update(timeSpan, true);
        }

        public void AddShadow()
        {
            // Four points one unit left, right, forward and back of mPos, each lifted 0.1 units on
            // Y.
            mGame.mShadowManager.AddShadow(mPos+Vector3.Left+Vector3.Up*0.1f,
                                           mPos+Vector3.Right+Vector3.Up*0.1f,
                                           mPos+Vector3.Forward+Vector3.Up*0.1f,
                                           mPos+Vector3.Backward+Vector3.Up*0.1f,
                                           Color.White);
        }

        public void SetColour(Vector3 lCol, Vector3 lAmbCol)
        {
            if (avatarRenderer == null)
            {
                return;
            }
            avatarRenderer.LightColor = lCol;
            avatarRenderer.AmbientLightColor = lAmbCol;
        }

        /// <summary>
        /// Fills boneToUpdate with each bone's world matrix: its animation transform, times its
        /// bind pose, times its parent's world matrix, or times renderer.World for a root bone.
        /// Bones are taken in index order, so a parent's entry must already be filled, and the list
        /// must already hold MaxBones entries.
        /// </summary>
        private static void BonesToWorldSpace(AvatarRenderer renderer,
                                              AvatarAnimation animation,
                                              List<Matrix> boneToUpdate)
        {
            IList<Matrix> bindPose = renderer.BindPose;
            IList<Matrix> boneTransforms = animation.BoneTransforms;
            IList<int> boneParents = renderer.ParentBones;

            for (int i = 0; i < AvatarRenderer.MaxBones; i++)
            {
                Matrix parentBone = boneParents[i] == AvatarRenderer.NoParentBone ? renderer.World : boneToUpdate[boneParents[i]];
                boneToUpdate[i] = (boneTransforms[i] * bindPose[i]) * parentBone;
            }
        }

        public void Render3d()
        {
            // Any one of the three missing conditions skips drawing for this frame.
            if (!mbShouldRender)
            {
                return;
            }
            if (avatarRenderer == null)
            {
                return;
            }
            if (currentAvatarAnimation == null)
            {
                return;
            }

            avatarRenderer.Draw(currentAvatarAnimation.BoneTransforms, currentAvatarAnimation.Expression);
        }
    }
}
