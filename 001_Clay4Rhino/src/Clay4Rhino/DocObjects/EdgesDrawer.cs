using Gumballs;
using Rhino.Display;
using System.Drawing.Imaging;
using System.Drawing;
using ClayKernel.Geometry;

namespace Clay4Rhino.DocObjects
{
    /// <summary>
    /// A class that draws edges for Clay4Rhino
    /// </summary>
    public class EdgesDrawer
    {
        //The clay whose edges are drawn
        protected Clay _clay;

        //The number of edges
        protected int _edgesNumber;

        //Buffers size = 2 * number of edges
        protected int _buffersSize;

        //
        //Number of elements written in the graphic buffers
        //

        private int _selectGraphicBufferElement = 0;
        private int _stdGraphicBufferElement = 0;
        private int _nakedGraphicBufferElement = 0;

        /// <summary>
        /// Stays true until the first DrawEdges call, so the renderer regenerates its buffers only
        /// on that first draw.
        /// </summary>
        private bool _generateBuffers = true;

        //
        //A boolean to know if the buffers have been allocated
        //
        private bool _isIndexInSelectOpenGLBufferConstructed = false;

        //
        //Indices buffers
        //

        private int[] _indexInStdOpenGLBuffer;

        //
        //Graphic buffers
        //
        
        private int[] _edgesStdVertices;
        private int[] _edgesNakedVertices;
        private int[] _edgesSelectVertices;

        /// <summary>
        /// The default constructor of the EdgesDrawer
        /// </summary>
        /// <param name="primitive">The primitive from which it will draw edges graphically</param>
        internal EdgesDrawer(Clay primitive)
        {
            _clay = primitive;
            _edgesNumber = _clay.Edges.Length;
            _buffersSize = _edgesNumber * 2;
            _generateBuffers = true;
        }

        internal void DrawEdges(DisplayPipeline display, Color standardColorEdges, Color selectEdgesColor, Color standardNakedEdges, Color standardNakedBoundaryEdges, int drawMode)
        {
            // Sorting happens once, on the first draw rather than in the constructor.
            // IsFeatureEdge is virtual and a derived constructor still changes _edgesNumber after
            // the base constructor. Later changes to feature flags are not re-sorted.
            if (!_isIndexInSelectOpenGLBufferConstructed)
            {
                AllocateMemoryIndexInSelectOpenGLBuffer();
                BufferAllocator.AllocateBuffer(1, out _indexInStdOpenGLBuffer);
                _isIndexInSelectOpenGLBufferConstructed = true;
            }

            // GumballStyle fields carry the three edge groups. LineWidth, DashPattern and
            // HoverColor hold the feature count, buffer and colour. ArrowLength, AxisIndices and
            // NormalColor do the same for standard edges, and HandleSize, HandleIndices and
            // SelectedColor for naked edges.
            GumballStyle edgesBuffers = new GumballStyle
                {
                    LineWidth = _selectGraphicBufferElement,
                    DashPattern = _edgesSelectVertices,
                    ArrowLength = _stdGraphicBufferElement,
                    AxisIndices = _edgesStdVertices,
                    HandleSize = _nakedGraphicBufferElement,
                    HandleIndices = _edgesNakedVertices,
                    FaceIndices = _indexInStdOpenGLBuffer,
                    HoverColor = selectEdgesColor,
                    SelectedColor = standardNakedEdges,
                    NormalColor = standardColorEdges,
                    DisabledColor = standardNakedBoundaryEdges,
                    SegmentCount = drawMode
                };

            MeshRenderer.Instance.Draw(_clay, _generateBuffers, display, edgesBuffers);
            _generateBuffers = false;
        }

        internal virtual bool IsFeatureEdge(int edgeIndex)
        {
            return _clay.Edges[edgeIndex].IsFeatureEdge;
        }

        /// <summary>
        /// Each edge writes its two vertex indices into exactly one group, so the counters count
        /// ints, not edges. For example, 12 edges give 24-slot buffers. With 3 feature edges,
        /// _selectGraphicBufferElement ends at 6. _edgesNumber must not exceed the clay's edge
        /// count.
        /// </summary>
        private void AllocateMemoryIndexInSelectOpenGLBuffer()
        {
            _edgesStdVertices = new int[_buffersSize];
            _edgesNakedVertices = new int[_buffersSize];
            _edgesSelectVertices = new int[_buffersSize];

            _nakedGraphicBufferElement = 
                _selectGraphicBufferElement = 
                _stdGraphicBufferElement = 0;

            for (int i = 0; i < _edgesNumber; i++)
            {
                int vi1 = _clay.Edges[i].I;
                int vi2 = _clay.Edges[i].J;

                // Feature is tested first, so an open-border edge that is also a feature edge goes
                // into the feature group.
                if (IsFeatureEdge(i)) //If it's a feature edge
                {
                    _edgesSelectVertices[_selectGraphicBufferElement++] = vi1;
                    _edgesSelectVertices[_selectGraphicBufferElement++] = vi2;
                }
                else //If it's a naked or a standard edge
                {
                    if (isItANaturalEdge(i)) //If it's a naked edge
                    {
                        _edgesNakedVertices[_nakedGraphicBufferElement++] = vi1;
                        _edgesNakedVertices[_nakedGraphicBufferElement++] = vi2;
                    }
                    else //If it's a standard edge
                    {
                        _edgesStdVertices[_stdGraphicBufferElement++] = vi1;
                        _edgesStdVertices[_stdGraphicBufferElement++] = vi2;
                    }
                }
            }
        }

        //
        //Return true if the edge has a single adjacent face
        //
        private bool isItANaturalEdge(int edgeIndex)
        {
            // Only exactly one adjacent face counts. An edge with no adjacent face falls into the
            // standard group.
            return (_clay.Edges[edgeIndex].FacesAdj == 1);
        }
    }
}
