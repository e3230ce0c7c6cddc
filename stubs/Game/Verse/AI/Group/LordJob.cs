// Stand-in for the host game's LordJob: what a group of pawns under one lord is doing.
namespace Verse.AI.Group
{
    public abstract partial class LordJob : IExposable
    {
        public Lord lord;
        public Map Map => lord?.Map;
        public abstract StateGraph CreateGraph();
        public virtual void ExposeData() { }
    }
}
