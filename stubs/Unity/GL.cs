// Stand-in for UnityEngine's GL matrix stack: kept as a stack of matrices, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class GL
    {
        private static readonly Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
        public static Matrix4x4 modelview = Matrix4x4.identity;
        public static void PushMatrix() => stack.Push(modelview);
        public static void PopMatrix() { if (stack.Count > 0) modelview = stack.Pop(); }
        public static void MultMatrix(Matrix4x4 m) => modelview = modelview * m;
    }
}
