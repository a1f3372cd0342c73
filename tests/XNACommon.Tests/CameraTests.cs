/*
 * Checks how XNARenderProperties builds its view and projection matrices and how far the current
 * camera moves toward the position and target set on it. The local Project helper puts a world
 * point through view times projection and divides by W, so the point the camera looks at lands on
 * (0, 0) and the top edge of the field of view lands on y = 1. Each test sets a goal, calls one of
 * the three Update methods and reads back mCurrCameraPos, mCurrCameraTarget and projected points.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace XNACommon.Tests
{
    public class CameraTests
    {
        static Vector2 Project(XNARenderProperties lCam, Vector3 lPoint)
        {
            // XNA matrices take row vectors, so the view comes first in the product.
            Vector4 lClip = Vector4.Transform(new Vector4(lPoint, 1), lCam.mView * lCam.mProjection);
            return new Vector2(lClip.X / lClip.W, lClip.Y / lClip.W);
        }

        [Fact]
        public void ViewAndProjectionFollowPositionTargetAndFovEasedByTrackRate()
        {
            var lCam = new XNARenderProperties(16f / 9f, null, null);
            lCam.mFov = 60;
            lCam.SetCameraPos(new Vector3(0, 0, 10));
            lCam.SetCameraTarget(Vector3.Zero);
            lCam.UpdateViewAndProjection();                      // track rate 1: straight there

            Assert.Equal(Vector2.Zero, Project(lCam, Vector3.Zero));
            // At distance 10 with a 60 degree field of view, the half-angle is 30 degrees, so the
            // top edge is 10 * tan(30°) ≈ 5.77 up.
            float lrTop = 10 * (float)Math.Tan(MathHelper.ToRadians(30));
            Assert.Equal(1.0f, Project(lCam, new Vector3(0, lrTop, 0)).Y, 3);

            lCam.mrTrackRate = 4;
            lCam.SetCameraPos(new Vector3(0, 0, 30));
            lCam.SetCameraTarget(new Vector3(8, 0, 0));
            lCam.UpdateViewAndProjection();
            // With track rate 4 the camera covers a quarter of the gap per update: 10 + (30 - 10)
            // / 4 = 15, and the target 0 + 8 / 4 = 2.
            Assert.Equal(new Vector3(0, 0, 15), lCam.mCurrCameraPos);
            Assert.Equal(new Vector3(2, 0, 0), lCam.mCurrCameraTarget);
            Assert.Equal(Vector2.Zero, Project(lCam, new Vector3(2, 0, 0)));

            // Jumps straight to the set position and target, skipping the easing.
            lCam.UpdateViewAndProjectionWithoutLerp();
            Assert.Equal(new Vector3(0, 0, 30), lCam.mCurrCameraPos);
            Assert.Equal(Vector2.Zero, Project(lCam, new Vector3(8, 0, 0)));
        }

        [Fact]
        public void WithoutMovementRebuildsFromTheCurrentCameraOnly()
        {
            var lCam = new XNARenderProperties(16f / 9f, null, null);
            lCam.SetCameraPos(new Vector3(0, 2, 10));
            lCam.SetCameraTarget(new Vector3(0, 1, 0));
            lCam.UpdateViewAndProjection();

            // 004's reflection pass: mirror the current camera in Y and rebuild.
            lCam.mCurrCameraPos.Y = -lCam.mCurrCameraPos.Y;
            lCam.mCurrCameraTarget.Y = -lCam.mCurrCameraTarget.Y;
            // Rebuilds from the edited current values without pulling them back toward the set
            // goal, so the mirrored Y survives.
            lCam.UpdateViewAndProjectionWithoutMovement();

            Assert.Equal(new Vector3(0, -2, 10), lCam.mCurrCameraPos);
            Assert.Equal(Vector2.Zero, Project(lCam, new Vector3(0, -1, 0)));
        }
    }
}
