// Stand-in for the host game's motes (Mote, MoteThrown): a short-lived visual thing at an exact position, a thrown one with a velocity.
using UnityEngine;

namespace Verse
{
    public partial class Mote : Thing
    {
        public Vector3 exactPosition;
        public float exactRotation;
        public float rotationRate;
        public float Scale { get; set; } = 1f;
        public override Vector3 DrawPos => exactPosition;
    }

    public partial class MoteThrown : Mote
    {
        public Vector3 velocity;
        public float airTimeLeft = 999999f;
        /// <summary>The flat angle of the velocity; setting it turns the velocity, keeping its speed.</summary>
        public float MoveAngle { get => velocity.AngleFlat(); set => SetVelocity(value, velocity.MagnitudeHorizontal()); }
        /// <summary>Angle 0 = +z, 90 = +x, as the host's flat angles.</summary>
        public void SetVelocity(float angle, float speed)
        {
            velocity = new Vector3(Mathf.Sin(angle * Mathf.Deg2Rad), 0f, Mathf.Cos(angle * Mathf.Deg2Rad)) * speed;
        }
    }
}
