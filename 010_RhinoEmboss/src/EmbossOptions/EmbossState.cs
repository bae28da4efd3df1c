/*
 * Holds an emboss operation with its height and depth float arrays; disposing only drops both
 * array references and leaves Operation set.
 */
namespace EmbossOptions
{
    using RhinoEmboss.Kernel.Operations;
    using System;

    internal class EmbossState : IDisposable
    {
        public EmbossOperation Operation;
        public float[] HeightValues;
        public float[] DepthValues;
        public EmbossState()
        {
        }
        public void Dispose()
        {
            HeightValues = null;
            DepthValues = null;
        }
    }
}
