// Stand-in for the host game's XML def readers (XmlInheritance, DirectXmlToObject, DirectXmlCrossRefLoader, FailMode), run by the host's own loader.
using System.Collections.Generic;
using System.Xml;

namespace Verse
{
    public enum FailMode { Silent, LogErrors }

    /// <summary>Registered def nodes; the stand-in's XML names no parents, so resolving keeps each node as written.</summary>
    public static partial class XmlInheritance
    {
        private static readonly List<XmlNode> registered = new List<XmlNode>();
        public static void TryRegister(XmlNode node, ModContentPack mod) { registered.Add(node); }
        public static void Resolve() { }
        public static void Clear() { registered.Clear(); }
    }

    public static partial class DirectXmlToObject
    {
        /// <summary>Reads a node as the host's loader does; def names it holds are filled by DirectXmlCrossRefLoader.</summary>
        public static T ObjectFromXml<T>(XmlNode xmlRoot, bool doPostLoad) => (T)HostLoader.ReadObject((XmlElement)xmlRoot, typeof(T));
    }

    public static partial class DirectXmlCrossRefLoader
    {
        public static void Clear() { }
        public static void ResolveAllWantedCrossReferences(FailMode failReportMode) => HostLoader.ResolveCrossRefs();
    }
}
