using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace XNACommon
{
    /// <summary>
    /// The camera of a 3D scene. SetCameraPos and SetCameraTarget set where it should go;
    /// UpdateViewAndProjection moves the current camera 1/mrTrackRate of the way there and builds
    /// mView and mProjection from it.
    /// </summary>
    public class XNARenderProperties
    {
        /// <summary>
        /// The far plane lies well beyond a sphere drawn around the camera at 10x scale.
        /// </summary>
        const float V_NEAR_PLANE = 0.1f;
        const float V_FAR_PLANE = 10000.0f;

        public GraphicsDeviceManager mGraphics;
        ContentManager mContent;
        float mAspectRatio;

        public Matrix mView;
        public Matrix mProjection;
        public Matrix mReflectionView;
        public Matrix mReflectionProjection;

        public Vector3 mCurrCameraPos;
        public Vector3 mCurrCameraTarget;
        Vector3 mCameraPos;
        Vector3 mCameraTarget;

        /// <summary>
        /// Field of view in degrees.
        /// </summary>
        public float mFov = 60.0f;

        /// <summary>
        /// Each update closes 1/mrTrackRate of the gap to the goal, so 1 snaps straight to it.
        /// </summary>
        public float mrTrackRate = 1.0f;

        /// <summary>
        /// Only stores its arguments: the game constructs this before the GraphicsDevice exists.
        /// </summary>
        public XNARenderProperties(float lAspectRatio, ContentManager lContent, GraphicsDeviceManager lGraphics)
        {
            mAspectRatio = lAspectRatio;
            mContent = lContent;
            mGraphics = lGraphics;
        }

        public void SetCameraPos(Vector3 lPos)
        {
            mCameraPos = lPos;
        }

        public void SetCameraTarget(Vector3 lTarget)
        {
            mCameraTarget = lTarget;
        }

        public void UpdateViewAndProjection()
        {
            mCurrCameraPos += (mCameraPos - mCurrCameraPos) / mrTrackRate;
            mCurrCameraTarget += (mCameraTarget - mCurrCameraTarget) / mrTrackRate;

            UpdateViewAndProjectionWithoutMovement();
        }

        public void UpdateViewAndProjectionWithoutLerp()
        {
            mCurrCameraPos = mCameraPos;
            mCurrCameraTarget = mCameraTarget;

            UpdateViewAndProjectionWithoutMovement();
        }

        /// <summary>
        /// Rebuilds the matrices from the current camera as it stands, for callers that moved
        /// mCurrCameraPos or mCurrCameraTarget themselves.
        /// </summary>
        public void UpdateViewAndProjectionWithoutMovement()
        {
            mView = Matrix.CreateLookAt(mCurrCameraPos, mCurrCameraTarget, Vector3.Up);
            mProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(mFov), mAspectRatio, V_NEAR_PLANE, V_FAR_PLANE);
        }
    }
}
