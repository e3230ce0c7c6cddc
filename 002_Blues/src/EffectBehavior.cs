namespace Blues
{
	/// <summary>
	/// Base for per-fleck behaviors over a fleck's age in ticks.
	/// </summary>
	public abstract class EffectBehavior
	{
		// How many ticks until this behavior is activated.
		public int startTick = 0;

		// How many ticks until this behavior stops working.
		public int stopTick = 0;

		/// <summary>
		/// Only behaviors that return true here change rotation through Process.
		/// </summary>
		public virtual bool ModifiesRot => false;

		public virtual void Process(int tick, ref float rot)
		{
		}
	}
}
