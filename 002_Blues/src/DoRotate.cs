/*
 * Rotation behaviour that adds one full turn every ticksForFullRotation ticks.
 */
namespace Blues
{
	public class DoRotate : EffectBehavior
	{
		public int ticksForFullRotation = 20;

		public override bool ModifiesRot => true;

		public override void Process(int tick, ref float rot)
		{
			rot += (360 * tick) / (float)ticksForFullRotation;
		}
	}
}
