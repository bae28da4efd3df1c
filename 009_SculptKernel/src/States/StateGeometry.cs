/*
 * Records vertex positions before they change, so sculpt edits can be undone and redone. Each
 * state is a dictionary from vertex index to a saved xyz copy. PushVertices fills the current
 * state with the first position seen for each vertex, and SaveStep closes that state and opens an
 * empty one. Undo and Redo swap the saved coordinates with the mesh's live ones, so the same
 * dictionary then holds the opposite side of the change; they then refresh face bounds and normals
 * and the vertex normals. A push after an undo or redo discards the states from the current index
 * onward.
 */
using System.Collections.Generic;
using System.Linq;
using SculptKernel.Geometry;

namespace SculptKernel.States
{
    internal class StateGeometry
    {
        private MeshSculpt _mesh;

        /// <summary>
        /// Set by Undo and Redo. The next PushVertices uses it to truncate the list once, then
        /// clears it.
        /// </summary>
        private bool _afterUndoModification;

        /// <summary>
        /// Index into _vertStates of the state being filled. It starts at 0 with one empty
        /// dictionary, so the list is never empty.
        /// </summary>
        private int _currentState;

        private List<Dictionary<uint, float[]>> _vertStates;


        internal MeshSculpt getMesh()
        {
            return this._mesh;
        }


        internal StateGeometry(MeshSculpt mesh)
        {
            _mesh = mesh;
            _currentState = 0;
            _vertStates = new List<Dictionary<uint, float[]>>();
            _vertStates.Add(new Dictionary<uint, float[]>());
        }


        internal void PushVertices(List<uint> iVerts)
        {
            //if true we have performed an undo op, so we have to delete the
            //futuristic states.
            if (this._afterUndoModification)
            {
                // For example, with 5 states and _currentState 2, entries 2 to 4 are removed and a
                // fresh empty dictionary becomes index 2.
                int statesToDelete = _vertStates.Count - _currentState;
                _vertStates.RemoveRange(_currentState, statesToDelete);
                _vertStates.Add(new Dictionary<uint, float[]>());
                this._afterUndoModification = false;
            }

            var vertexArray = _mesh.MeshData.VertexData.VerticesXYZ;
            foreach (var iVert in iVerts)
            {
                // Only the first capture per vertex is kept, so the state holds the position from
                // before the step's first change, even if a stroke touches the vertex many times.
                if (!_vertStates[_currentState].ContainsKey(iVert))
                {
                    // Positions are stored flat, three floats per vertex, so vertex n starts at n
                    // * 3.
                    var offset = iVert * 3;
                    _vertStates[_currentState].Add(iVert, new float[] 
                    {
						vertexArray[offset],
						vertexArray[offset + 1],
						vertexArray[offset + 2]
					});
                }
            }
        }


        internal void SaveStep()
        {
            // Closes the current state. Later pushes go into the new empty dictionary.
            _currentState++;
            _vertStates.Add(new Dictionary<uint, float[]>());
        }



        internal bool Undo()
        {
            // At state 0 there is nothing earlier to restore, so Undo reports false and leaves the
            // mesh unchanged.
            if (_currentState - 1 < 0)
            { 
                return false;
            }

            _currentState--;
            this.ApplyChangesOnMesh();
            this._afterUndoModification = true;
            return true;
        }

        internal bool Redo()
        {
            // Fails when the current index is already the last state in the list.
            if (_currentState + 1 > _vertStates.Count - 1)
            {
                return false;
            }

            this.ApplyChangesOnMesh();
            this._afterUndoModification = true;
            _currentState++;
            return true;
        }

        private void ApplyChangesOnMesh()
        {
            float oldX, oldY;
            float oldZ = 0.0f;
            // Swaps each saved position with the live one. Afterwards the dictionary holds the
            // positions that were just replaced, so applying the same entry again reverses the
            // change.
            foreach (var saved in _vertStates[_currentState])
            {
                oldX = _mesh.MeshData.VertexData.VerticesXYZ[saved.Key * 3];
                oldY = _mesh.MeshData.VertexData.VerticesXYZ[saved.Key * 3 + 1];
                oldZ = _mesh.MeshData.VertexData.VerticesXYZ[saved.Key * 3 + 2];

                _mesh.MeshData.VertexData.VerticesXYZ[saved.Key * 3] = saved.Value[0];
                _mesh.MeshData.VertexData.VerticesXYZ[saved.Key * 3 + 1] = saved.Value[1];
                _mesh.MeshData.VertexData.VerticesXYZ[saved.Key * 3 + 2] = saved.Value[2];

                saved.Value[0] = oldX;
                saved.Value[1] = oldY;
                saved.Value[2] = oldZ;
            }

            // Vertex positions were written directly, so face bounds and normals and the normals
            // of the swapped vertices are recomputed.
            _mesh.MeshData.IndexData.UpdateFacesAabbAndNormal(null);
            _mesh.MeshData.VertexData.UpdateVerticesNormal(_vertStates[_currentState].Keys.ToList());
        }
    }
}
