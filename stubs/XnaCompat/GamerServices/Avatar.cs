// Stands in for XNA 3.1's avatar types (Microsoft.Xna.Framework.GamerServices), the Xbox avatar
// service: a plain stand-in. A description is a fixed-length array of bytes (random, or derived from a
// gamertag); the renderer keeps its matrices and lights and draws nothing, as XNA on Windows did; an
// animation has a length and a position that Update advances, identity bone transforms and a neutral
// expression.
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female,
        Male
    }

    /// <summary>The animations the games name, in alphabetical order (values 0 to 29).</summary>
    public enum AvatarAnimationPreset
    {
        Celebrate,
        Clap,
        FemaleAngry,
        FemaleConfused,
        FemaleCry,
        FemaleIdleCheckNails,
        FemaleIdleFixShoe,
        FemaleIdleLookAround,
        FemaleIdleShiftWeight,
        FemaleLaugh,
        FemaleShocked,
        FemaleYawn,
        MaleAngry,
        MaleConfused,
        MaleCry,
        MaleIdleCheckHand,
        MaleIdleLookAround,
        MaleIdleShiftWeight,
        MaleIdleStretch,
        MaleLaugh,
        MaleSurprised,
        MaleYawn,
        Stand0,
        Stand1,
        Stand2,
        Stand3,
        Stand4,
        Stand5,
        Stand6,
        Stand7
    }

    /// <summary>The avatar's face; the stand-in's animations keep the neutral one.</summary>
    public struct AvatarExpression
    {
    }

    public class AvatarDescription
    {
        /// <summary>The length of every description.</summary>
        const int DescriptionLength = 1000;

        readonly byte[] description;

        public AvatarDescription(byte[] data)
        {
            description = data;
        }

        /// <summary>The bytes that describe the avatar (sent and stored by the games).</summary>
        public byte[] Description { get { return description; } }

        /// <summary>True for a description of the fixed length.</summary>
        public bool IsValid { get { return description != null && description.Length == DescriptionLength; } }

        public AvatarBodyType BodyType { get { return (description[0] & 1) == 0 ? AvatarBodyType.Female : AvatarBodyType.Male; } }

        public static AvatarDescription CreateRandom()
        {
            byte[] data = new byte[DescriptionLength];
            Random.Shared.NextBytes(data);
            return new AvatarDescription(data);
        }

        /// <summary>The same bytes for the same gamertag, run after run.</summary>
        internal static AvatarDescription FromGamertag(string gamertag)
        {
            byte[] data = new byte[DescriptionLength];
            for (int offset = 0, block = 0; offset < DescriptionLength; offset += 32, block++)
            {
                byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(block + ":" + gamertag));
                Array.Copy(hash, 0, data, offset, Math.Min(32, DescriptionLength - offset));
            }
            return new AvatarDescription(data);
        }
    }

    public class AvatarRenderer : IDisposable
    {
        public const int MaxBones = 71;
        public const int NoParentBone = -1;

        static readonly ReadOnlyCollection<Matrix> bindPose = AvatarAnimation.IdentityBones;
        static readonly ReadOnlyCollection<int> parentBones = new ReadOnlyCollection<int>(Array.ConvertAll(new int[MaxBones], i => NoParentBone));

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
        }

        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 LightDirection { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 AmbientLightColor { get; set; }

        /// <summary>There is no model to load.</summary>
        public bool IsLoaded { get { return true; } }

        /// <summary>Identity bind pose: the stand-in's skeleton has every bone at the origin.</summary>
        public ReadOnlyCollection<Matrix> BindPose { get { return bindPose; } }

        /// <summary>Every bone is a root bone.</summary>
        public ReadOnlyCollection<int> ParentBones { get { return parentBones; } }

        /// <summary>Draws nothing, as XNA on Windows did.</summary>
        public void Draw(System.Collections.Generic.IList<Matrix> bones, AvatarExpression expression)
        {
        }

        /// <summary>Holds no graphics resources to release.</summary>
        public void Dispose()
        {
        }
    }

    public class AvatarAnimation
    {
        /// <summary>The length of every clip.</summary>
        static readonly TimeSpan ClipLength = TimeSpan.FromSeconds(3);

        internal static readonly ReadOnlyCollection<Matrix> IdentityBones =
            new ReadOnlyCollection<Matrix>(Array.ConvertAll(new int[AvatarRenderer.MaxBones], i => Matrix.Identity));

        TimeSpan currentPosition;

        public AvatarAnimation(AvatarAnimationPreset animationPreset)
        {
        }

        public TimeSpan Length { get { return ClipLength; } }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        public ReadOnlyCollection<Matrix> BoneTransforms { get { return IdentityBones; } }

        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        /// <summary>Advances the position; at the end it wraps when looping, else it stops there.</summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            currentPosition += elapsedAnimationTime;
            if (currentPosition >= ClipLength)
            {
                currentPosition = loop ? TimeSpan.FromTicks(currentPosition.Ticks % ClipLength.Ticks) : ClipLength;
            }
        }
    }
}
