/*
 * Rotation behaviour that swings rot by up to swayAngle degrees, one cycle every swayRate ticks.
 */
namespace Blues
{
	public class DoSway : EffectBehavior
	{
		public float swayAngle = 15f;
		public int swayRate = 20;

		public override bool ModifiesRot => true;

		public override void Process(int tick, ref float rot)
		{
			float cycleAngle = (float)tick / (float)swayRate * 360f;
			rot += BlastTrig.UnitDir(cycleAngle).x * swayAngle;
		}
	}
}
