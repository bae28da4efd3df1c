/*
 * Builds and maintains an octree over the faces of a sculpt mesh and uses it for line picking and
 * sphere queries. ComputeOctree pads the vertex bounding box and hands every face index to a new
 * root cell. After sculpting, UpdateOctree either rebuilds the tree or moves only the given faces:
 * it first detaches faces whose barycenter has left their leaf's split box, then inserts them
 * again from the root. _faceLeaf and _facePosInLeaf store each face's leaf and its slot in that
 * leaf's face list, and the incremental update reads and rewrites both, so they must stay in step
 * with the leaf lists. Line picking culls inner cells by their loose boxes with a slab test, tests
 * the faces of the leaves it reaches with a triangle test, and keeps the hit closest to the line's
 * end point across all leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using SculptKernel.Graphics;
using Mesh = SculptKernel.Geometry.MeshSculpt;
using SculptKernel.Geometry;

namespace SculptKernel.Math3d
{
	/// <summary>
	/// Octree
	/// </summary>
	internal class Octree
	{
		/// <summary>
		/// The mesh
		/// </summary>
		private Mesh _mesh;
		/// <summary>
		/// The root
		/// </summary>
		private OctreeCell _root;
		/// <summary>
		/// The face position in leaf
		/// </summary>
		uint[] _facePosInLeaf;
		/// <summary>
		/// The face leaf
		/// </summary>
		List<OctreeCell> _faceLeaf;

		/// <summary>
		/// The leaves update
		/// </summary>
		private List<OctreeCell> _leavesUpdate;

		/// <summary>
		/// The _previous intersection point
		/// </summary>
		Point3d _previousIntersectionPoint = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);

		/// <summary>
		/// The _previous intersection face
		/// </summary>
		int _previousIntersectionFace = -1;

		/// <summary>
		/// Supplies the infinity seeds for the bounding box, the vector helpers, and the EPSILON
		/// and ANGLE_DISCARD thresholds used by the intersection tests.
		/// </summary>
		private Utils _utils;

		/// <summary>
		/// Initializes a new instance of the <see cref="Octree"/> class.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		/// <param name="utils">The utils.</param>
        internal Octree(Mesh mesh, Utils utils) {
			_utils = utils;
			_mesh = mesh;
			_root = null;
			_facePosInLeaf = null;
			// Stays empty until AllocateArrays sizes it to the face count, because the incremental
			// updates index it by face.
			_faceLeaf = new List<OctreeCell>();
			_leavesUpdate = new List<OctreeCell>();
		}
		#region GetSet
		/// <summary>
		/// Gets the face position in leaf.
		/// </summary>
		/// <returns></returns>
		internal uint[] GetFacePosInLeaf()
		{
			return _facePosInLeaf;
		}
		/// <summary>
		/// Gets the face leaf.
		/// </summary>
		/// <returns></returns>
		internal List<OctreeCell> GetFaceLeaf()
		{
			return _faceLeaf;
		}
		/// <summary>
		/// Gets the leaves update.
		/// </summary>
		/// <returns></returns>
		internal List<OctreeCell> GetLeavesUpdate()
		{
			return _leavesUpdate;
		}
		/// <summary>
		///Gets the bound. 
		/// </summary>
		internal double[] GetBound()
		{
			// Returns the root's split box in the order minX, minY, minZ, maxX, maxY, maxZ, so the
			// root must already have been created by ComputeOctree.
			return _root.getAabbSplit();
		}
		#endregion

        /// <summary>
        /// Allocates the size of the arrays.
        /// </summary>
		internal void AllocateArrays() {
			// Sizes both per-face tables to the current face count, with every leaf entry null, so
			// that indexing by face index stays in range.
			int numF = this._mesh.MeshData.IndexData.GetNumberFaces();
			this._facePosInLeaf = new uint[numF];
			this._faceLeaf = Enumerable.Repeat((OctreeCell)null, numF).ToList<OctreeCell>();
		}
		/// <summary>
		/// Intersections the line.
		/// </summary>
		/// <param name="frustumLine">The frustum line.</param>
		/// <param name="face">The face.</param>
		/// <param name="intersectionPoint">The intersection point.</param>
		/// <returns></returns>
		internal bool IntersectLine(Line frustumLine, out int face, out Point3d intersectionPoint) {
			// Resets the best-hit memory so that a hit from an earlier pick cannot win this query;
			// any real point is nearer to the line end than the MaxValue sentinel.
			this._previousIntersectionPoint = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);
			this._previousIntersectionFace = -1;
			// A zero direction component gives an infinite reciprocal under IEEE double division.
			Vector3d invDirection = new Vector3d(1.0 / frustumLine.Direction.X, 1.0 / frustumLine.Direction.Y, 1.0 / frustumLine.Direction.Z);
			// sign holds, for each axis, two indices into a box array laid out as minX, minY,
			// minZ, maxX, maxY, maxZ: first the slab the line enters by, then the one it leaves
			// by. For example, a negative X direction enters through maxX, so sign[0] is 3 and
			// sign[1] is 0.
			int[] sign = new int[6];
			if (invDirection.X < 0.0) {
				sign[0] = 3;
				sign[1] = 0;
			} else {
				sign[0] = 0;
				sign[1] = 3;
			}
			if (invDirection.Y < 0.0) {
				sign[2] = 4;
				sign[3] = 1;
			} else {
				sign[2] = 1;
				sign[3] = 4;
			}
			if (invDirection.Z < 0.0) {
				sign[4] = 5;
				sign[5] = 2;
			} else {
				sign[4] = 2;
				sign[5] = 5;
			}
			float[] normals = this._mesh.MeshData.IndexData.GetFaceNormals();
			int[] faces = this._mesh.MeshData.IndexData.GetFaces();
			// Triangle-type meshes are intersected against the triangle index array instead of the
			// face array.
			if (this._mesh.GetTrianglesType()) {
				faces = this._mesh.MeshData.IndexData.GetTriangles();
			}
			float[] vertices = this._mesh.MeshData.VertexData.VerticesXYZ;
            return this.IntersectLine(invDirection, sign, normals, faces, vertices, frustumLine, out face, out intersectionPoint, this._root);
		}
		internal List<uint> IntersectSphere(Point3d vert, float radiusSquared, List<OctreeCell> leavesHit, int hint)
		{
			return _root.collectIntersectSphere(vert, radiusSquared, leavesHit);
		}
		/// <summary>
		/// Updates the octree.
		/// </summary>
		internal void UpdateOctree(List<uint> iFaces=null)
		{
			// With a face list, only those faces are relocated: removal returns the faces that
			// left their leaf, and only those are reinserted. A null or empty list instead
			// rebuilds the whole tree with 30 percent padding.
			if (iFaces!=null && iFaces.Count>0)
			{
				var facesToMove = UpdateOctreeRemove(iFaces);
				UpdateOctreeAdd(facesToMove);
			}
			else
				ComputeOctree(null, 0.3f);
			// The mesh center is recomputed on both paths.
			_mesh.MeshData.TransformData.computeCenter();
		}
        private double[] ComputeAabb()
        {
            var meshS = _mesh;

            int n = meshS.MeshData.VertexData.GetNumberOfVertices();
            float[] vertices = meshS.MeshData.VertexData.VerticesXYZ;

            // Seeding with positive and negative infinity lets the first vertex set every bound;
            // with no vertices, the box comes back inverted, with each minimum above its maximum.
            var minX = _utils.PositiveInfinity;
            var minY = _utils.PositiveInfinity;
            var minZ = _utils.PositiveInfinity;
            var maxX = _utils.NegativeInfinity;
            var maxY = _utils.NegativeInfinity;
            var maxZ = _utils.NegativeInfinity;

            for (int i = 0; i < n; i++)
            {
                // VerticesXYZ holds three floats per vertex, so vertex i starts at 3*i.
                var nIdx = i * 3;
                float px = vertices[nIdx];
                float py = vertices[nIdx + 1];
                float pz = vertices[nIdx + 2];
                if (px < minX)
                    minX = px;
                if (px > maxX)
                    maxX = px;
                if (py < minY)
                    minY = py;
                if (py > maxY)
                    maxY = py;
                if (pz < minZ)
                    minZ = pz;
                if (pz > maxZ)
                    maxZ = pz;
            }
            return new double[] { minX, minY, minZ, maxX, maxY, maxZ };
        }
		/// <summary>
		/// Computes the octree.
		/// </summary>
		/// <param name="abRoot">The ab root.</param>
		/// <param name="factor">The factor.</param>
		internal void ComputeOctree(double[] abRoot, float factor) {
			Mesh meshS = _mesh;

			// A null box makes the tree fit the current vertices.
			if (abRoot==null)
				abRoot = ComputeAabb();

			double minX = abRoot[0];
			double minY = abRoot[1];
			double minZ = abRoot[2];
			double maxX = abRoot[3];
			double maxY = abRoot[4];
			double maxZ = abRoot[5];

			double boxX = maxX - minX;
			double boxY = maxY - minY;
			double boxZ = maxZ - minZ;


			// Each axis grows on both sides by factor times its own extent, so moved faces are
			// less likely to fall outside the root. For example, X from 0 to 10 with factor 0.3
			// becomes -3 to 13.
			if (factor != 0)
			{
				var t = boxX * factor;
				minX = minX - t;
				maxX = maxX + t;

				t = boxY * factor;
				minY = minY - t;
				maxY = maxY + t;

				t = boxZ * factor;
				minZ = minZ - t;
				maxZ = maxZ + t;
			}
			// Proportional padding cannot open an axis of zero extent, so a flat axis instead gets
			// a fifth of the box diagonal on each side. For example, a planar mesh 3 by 4 in X and
			// Y has diagonal 5, so its Z range becomes z-1 to z+1. If all three extents are zero,
			// this padding is zero too.
			double flatPadding = Math.Sqrt(boxX * boxX + boxY * boxY + boxZ * boxZ) * 0.20;

			if (minX == maxX)
			{
				minX = minX - flatPadding;
				maxX = maxX + flatPadding;
			}
			if (minY == maxY)
			{
				minY = minY - flatPadding;
				maxY = maxY + flatPadding;
			}
			if (minZ == maxZ)
			{
				minZ = minZ - flatPadding;
				maxZ = maxZ + flatPadding;
			}

			// Every face index from 0 to n-1 is handed to the new root cell's build.
			int n = meshS.MeshData.IndexData.GetNumberFaces();

			List<UInt32> faces = new List<UInt32>(n);
			for (UInt32 i = 0; i < n; i++)
				faces.Add(i);

			_root = new OctreeCell();
			_root.setAabbSplit(minX, minY, minZ, maxX, maxY, maxZ);
			_root.build(meshS, faces);
        }

		/// <summary>
		/// Updates the octree remove.
		/// </summary>
		/// <param name="iFaces">The i faces.</param>
		internal List<UInt32> UpdateOctreeRemove(List<UInt32> iFaces)
		{
			var meshS = _mesh;
			//Leaves Update treatment
			float[] facesBarycenters;
			float[] facesBoxes;
			uint[] facePosInLeaf;
			List<OctreeCell> faceLeaf;
			facesBarycenters = meshS.MeshData.IndexData.GetFaceCenters();
			facesBoxes = meshS.MeshData.IndexData.GetFaceBoxes();
			facePosInLeaf = this._facePosInLeaf;
			faceLeaf = this._faceLeaf;

			int n = iFaces.Count;
			List<uint> facesToMove = new List<uint>();

			for (int f = 0; f < n; f++)
			{
				// n6 indexes the per-face box array, which has six floats per face, and n3 indexes
				// the barycenter array, which has three floats per face.
				int iFace = (int)iFaces[f];
				int n6 = iFace * 6;
				int n3 = iFace * 3;

				// Each listed face must already have a leaf recorded, since that leaf's box is
				// read straight away.
				var cell = faceLeaf[iFace];
				var aabb = cell.getAabbSplit();
				float cx = facesBarycenters[n3];
				float cy = facesBarycenters[n3 + 1];
				float cz = facesBarycenters[n3 + 2];
				// A face stays only if its barycenter lies in the half-open split box, above each
				// minimum and at most each maximum; a barycenter exactly on a minimum counts as
				// outside, and the face is moved.
				if (cx <= aabb[0] || cy <= aabb[1] || cz <= aabb[2] || cx > aabb[3] || cy > aabb[4] || cz > aabb[5])
				{
					facesToMove.Add(iFaces[f]);
					var leafFaces = cell.getIFaces();
					if (leafFaces.Count > 0)
					{//Reorganisation
						// Swap-remove: the leaf's last face takes the departing face's slot, so no
						// other entries shift. For example, with leaf list [4, 9, 7], removing
						// face 9 at slot 1 writes 7 into slot 1, sets facePosInLeaf[7] to 1 and
						// drops the tail, leaving [4, 7]. The departing face's own leaf and slot
						// entries are left as they were, for UpdateOctreeAdd to read.
						uint last = leafFaces[leafFaces.Count - 1];

						uint posInLeaf = facePosInLeaf[iFace];
						leafFaces[(int)posInLeaf] = last;
						facePosInLeaf[(int)last] = posInLeaf;
						leafFaces.RemoveAt(leafFaces.Count - 1);
					}
				}
				else
				{//Resizing
					// A face that stays only enlarges its leaf's loose box to cover the face's new
					// bounds; the split box checked above is what decides membership.
					cell.expandsAabbLoose(facesBoxes[n6], facesBoxes[n6 + 1], facesBoxes[n6 + 2],
						facesBoxes[n6 + 3], facesBoxes[n6 + 4], facesBoxes[n6 + 5]);
				}
			}
			return facesToMove;
		}


		/// <summary>
		/// Updates the octree add.
		/// </summary>
		/// <param name="facesToMove">The faces to move.</param>
		internal void UpdateOctreeAdd(List<uint> facesToMove)
		{
			var meshS = _mesh;
			//Leaves Update treatment
			float[] facesBarycenters;
			float[] facesBoxes;
			uint[] facePosInLeaf;
			List<OctreeCell> faceLeaf;
			facesBarycenters = meshS.MeshData.IndexData.GetFaceCenters();
			facesBoxes = meshS.MeshData.IndexData.GetFaceBoxes();
			facePosInLeaf = this._facePosInLeaf;
			faceLeaf = this._faceLeaf;

			int n = facesToMove.Count;

			OctreeCell root = this._root;
			// The root's loose box, not its split box, decides whether a face still fits in the
			// tree.
			double[] aabb = root.getAabbLoose();
			#region Root loose box
			double rootMinX = aabb[0];
			double rootMinY = aabb[1];
			double rootMinZ = aabb[2];
			double rootMaxX = aabb[3];
			double rootMaxY = aabb[4];
			double rootMaxZ = aabb[5];
			#endregion
			for (int f = 0; f < n; f++)
			{
				int iFace = (int)facesToMove[f];
				int n3 = iFace * 3;
				int n6 = iFace * 6;
				Point3f point = new Point3f(facesBarycenters[n3], facesBarycenters[n3 + 1], facesBarycenters[n3 + 2]);
				var boundingBox = new List<double>() { facesBoxes[n6], facesBoxes[n6 + 1], facesBoxes[n6 + 2],
				facesBoxes[n6 + 3], facesBoxes[n6 + 4], facesBoxes[n6 + 5] };
				// A face whose box lies wholly outside the root's loose box on any axis cannot be
				// inserted, so the whole tree is rebuilt from fresh vertex bounds and the loop
				// stops. The rebuild hands every face index to the new root, including faces not
				// yet visited.
				if (boundingBox[0] > rootMaxX || boundingBox[3] < rootMinX || boundingBox[1] > rootMaxY ||
					boundingBox[4] < rootMinY || boundingBox[2] > rootMaxZ || boundingBox[5] < rootMinZ)
				{
					this.ComputeOctree(null, 0.3f);
					this._leavesUpdate = new List<OctreeCell>();
					return;
				}
				OctreeCell cell = faceLeaf[iFace];
				// When addFace returns a leaf, the code takes the face to be last in that leaf's
				// list and records that slot and leaf.
				var newLeaf = root.addFace(iFace, boundingBox, point);
				if (newLeaf!=null)
				{
				facePosInLeaf[iFace] = (uint)(newLeaf.getIFaces().Count - 1);
				faceLeaf[iFace] = newLeaf;
				}
				else
				{
					//Array index is not modified
					var iFaces = cell.getIFaces();
					// With no new leaf, the face goes back onto the end of the leaf it was removed
					// from, at the slot equal to the count before the append.
					facePosInLeaf[iFace] = (uint)iFaces.Count;
					iFaces.Add(facesToMove[f]);
				}


			}
		}

		/// <summary>
		/// Intersections the line.
		/// </summary>
		/// <param name="invDirection">The line.</param>
		/// <param name="sign">The sign.</param>
		/// <param name="normals">The normals.</param>
		/// <param name="faces">The faces.</param>
		/// <param name="vertices">The vertices.</param>
		/// <param name="frustumLine">The frustum line.</param>
		/// <param name="face">The face.</param>
		/// <param name="intersectionPoint">The intersection point.</param>
		/// <param name="currentCell">The current cell.</param>
		/// <returns></returns>
		private bool IntersectLine
			(Vector3d invDirection, int[] sign, float[] normals, int[] faces, float[] vertices, Line frustumLine, out int face, out Point3d intersectionPoint, OctreeCell currentCell) {
			// Outputs start as -1 and Unset so that a miss reports no face.
			face = -1;
			intersectionPoint = Point3d.Unset;

			if (currentCell.IsLeaf) {
				bool result =
					this.IntersectLineOctreeLeaf(normals, faces, vertices, frustumLine, out face, out intersectionPoint, currentCell);
				if (result)
				{
					// Each leaf hit competes with the best hit of the whole query, measured as
					// squared distance to the line's To point, so the winner is the hit nearest
					// that end; a tie goes to the newer hit.
					double oldDistance = (frustumLine.To - this._previousIntersectionPoint).SquareLength;
					double newDistance = (frustumLine.To - intersectionPoint).SquareLength;
					if (oldDistance >= newDistance)
					{
						_previousIntersectionPoint = intersectionPoint;
						_previousIntersectionFace = face;
						return result;
					}
					else
					{
						// A farther leaf hit still returns true, but with the stored nearer hit,
						// so callers up the recursion receive the best hit found so far.
						intersectionPoint = this._previousIntersectionPoint;
						face = _previousIntersectionFace;
					}
				}
				return result;
			}


			
			// Only inner cells are culled by their loose box; a leaf reached by recursion is
			// tested face by face without a box check.
			double[] aabb = currentCell.getAabbLoose();
			if(this.IntersectLineBox(invDirection,sign,frustumLine,aabb)){
				// Every child is visited, and each child that reports a hit overwrites the
				// outputs; because leaves hand back the stored best, the last reporting child
				// already carries the nearest hit found so far.
				for (int ch = 0; ch < 8; ch++) {
					Point3d childPoint;
					OctreeCell child = currentCell.getChildren()[ch];
					int childFace;
					if (child != null && this.IntersectLine
						(invDirection, sign, normals, faces, vertices, frustumLine, out childFace, out childPoint, child))
						{
						intersectionPoint = childPoint;
						face = childFace;
					}
				}
				if (face != -1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Intersections the line box.
		/// </summary>
		/// <param name="invDirection">The line.</param>
		/// <param name="sign">The sign.</param>
		/// <param name="frustumLine">The frustum line.</param>
		/// <param name="aabb">The aabb.</param>
		/// <returns></returns>
		private bool IntersectLineBox(
			Vector3d invDirection, int[] sign, Line frustumLine, double[] aabb) {
			// Slab test: each t is where the line crosses one plane of the box, in multiples of
			// the direction from From. The line misses when the X entry comes after the Y exit or
			// the other way round; otherwise the interval narrows to the overlap and is checked
			// against Z the same way. For example, from the origin along (1, 1, 1), a box spanning
			// 2 to 4 on every axis gives t from 2 to 4 on each axis, so the test passes.
			double tmin = (aabb[sign[0]] - frustumLine.FromX) * invDirection.X;
			double tmax = (aabb[sign[1]] - frustumLine.FromX) * invDirection.X;
			double tymin = (aabb[sign[2]] - frustumLine.FromY) * invDirection.Y;
			double tymax = (aabb[sign[3]] - frustumLine.FromY) * invDirection.Y;
			if (((tmin > tymax) || (tymin > tmax))) {
				return false;
			}
			if (tymin > tmin)
				tmin = tymin;
			if (tymax < tmax)
				tmax = tymax;
			double tzmin = (aabb[sign[4]] - frustumLine.FromZ) * invDirection.Z;
			double tzmax = (aabb[sign[5]] - frustumLine.FromZ) * invDirection.Z;
			if ((tmin > tzmax) || (tzmin > tmax)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Intersections the line octree leaf.
		/// </summary>
		/// <param name="normals">The normals.</param>
		/// <param name="faces">The faces.</param>
		/// <param name="vertices">The vertices.</param>
		/// <param name="frustumLine">The frustum line.</param>
		/// <param name="face">The face.</param>
		/// <param name="intersectionPoint">The intersection point.</param>
		/// <param name="currentCell">The current cell.</param>
		/// <returns></returns>
		private bool IntersectLineOctreeLeaf
			(float[] normals, int[] faces, float[] vertices,
			Line frustumLine, out int face, out Point3d intersectionPoint, OctreeCell currentCell) {
			face = -1;
			intersectionPoint = Point3d.Unset;

			var leafFaces = currentCell.getIFaces();
			int numberofFaces;
			numberofFaces = leafFaces.Count;
			if (numberofFaces == 0) {
				return false;
			}
			bool intersection = false;
			double distance = double.MaxValue;
			// The direction is unitized only for the angle test; the triangle tests below use the
			// raw direction.
			Vector3d line = frustumLine.Direction;
			line.Unitize();
			for (int f = 0; f < numberofFaces; f++) {

				int facePos = (int)leafFaces[f];
				float nx = normals[facePos * 3]; float ny = normals[facePos * 3 + 1]; float nz = normals[facePos * 3 + 2];
				Vector3f normal = new Vector3f(nx, ny, nz);
				normal.Unitize();
				double angle = Vector3d.VectorAngle(new Vector3d(normal), line);
				// Faces whose normal lies farther than ANGLE_DISCARD from the ray direction, as
				// measured by VectorAngle, are skipped before any triangle test.
				if (angle <= this._utils.ANGLE_DISCARD)
				{
					// GetDim is used as the number of index entries per face, so this face's
					// corners start at the face index times that count.
					int firstCorner = (int)leafFaces[f] * this._mesh.GetDim();

					Point3f vert0 = new Point3f
						(vertices[faces[firstCorner + 0]*3],
						vertices[faces[firstCorner + 0]*3+1],
						vertices[faces[firstCorner + 0]*3+2]);
					Point3f vert1 = new Point3f
						(vertices[faces[firstCorner + 1]*3],
						vertices[faces[firstCorner + 1]*3+1],
						vertices[faces[firstCorner + 1]*3+2]);
					Point3f vert2 = new Point3f
						(vertices[faces[firstCorner + 2]*3],
						vertices[faces[firstCorner + 2]*3+1],
						vertices[faces[firstCorner + 2]*3+2]);
					// The fourth corner is read only for quad meshes and otherwise stays at the
					// origin.
					Point3f vert3 = new Point3f() { X = 0, Y = 0, Z = 0 };
					if (this._mesh.GetQuadsType())
					{
						vert3.X = vertices[faces[firstCorner + 3] * 3];
						vert3.Y = vertices[faces[firstCorner + 3] * 3 + 1];
						vert3.Z = vertices[faces[firstCorner + 3] * 3 + 2];
					}

					Point3d inPoint;
					Point3f orig = new Point3f
						((float)frustumLine.FromX, (float)frustumLine.FromY, (float)frustumLine.FromZ);
					Point3f dir = new Point3f
						((float)frustumLine.Direction.X, (float)frustumLine.Direction.Y, (float)frustumLine.Direction.Z);
					// Triangle meshes get one test; otherwise the face is split along its 0-2
					// diagonal into triangles 0-1-2 and 0-2-3, and the second is tried only if the
					// first misses.
					bool hit = this._mesh.GetTrianglesType()
						? this.IntersectTriangle(orig, dir, vert0, vert1, vert2, true, out inPoint)
						: this.IntersectTriangle(orig, dir, vert0, vert1, vert2, true, out inPoint) ||
						  this.IntersectTriangle(orig, dir, vert0, vert2, vert3, true, out inPoint);
					if (hit) {
						// Within the leaf, the kept hit is the one nearest the line's To point, as
						// in the recursion; because the comparison is >=, a later face wins a tie.
						double newDistance = (frustumLine.To - inPoint).SquareLength;
						if (distance >= newDistance) {
							distance = newDistance;
							face = facePos;
							intersectionPoint = inPoint;
							intersection = true;
						}
					}
				}
			}
			return intersection;
		}

		/// <summary>
		/// Intersections the triangle.
		/// </summary>
		/// <param name="orig">The orig.</param>
		/// <param name="dir">The dir.</param>
		/// <param name="vert0">The vert0.</param>
		/// <param name="vert1">The vert1.</param>
		/// <param name="vert2">The vert2.</param>
		/// <param name="getIntersectPoint">if set to <c>true</c> [get intersect point].</param>
		/// <param name="intersectPoint">The intersect point.</param>
		/// <returns></returns>
		private bool IntersectTriangle(Point3f orig, Point3f dir, Point3f vert0, Point3f vert1,
			Point3f vert2, bool getIntersectPoint, out Point3d intersectPoint) {
			Point3f edge1 = new Point3f(), edge2 = new Point3f(), tvec, pvec, qvec;

			intersectPoint = new Point3d();
			// Möller–Trumbore test: det is edge1 dotted with dir crossed with edge2, and a value
			// within EPSILON of zero means the line runs parallel to the triangle's plane.
			edge1 = this._utils.Subtract(vert1, vert0);
			edge2 = this._utils.Subtract(vert2, vert0);

			pvec = this._utils.CrossProduct(dir, edge2);
			float det = this._utils.DotProduct(edge1, pvec);

			if (det > -this._utils.EPSILON && det < this._utils.EPSILON)
				return false;
			float invDet = 1.0f / det;

			tvec = this._utils.Subtract(orig, vert0);
			// u and v are the barycentric weights of the crossing point for vert1 and vert2; the
			// point is inside only when both are non-negative and their sum is at most 1.
			float u = this._utils.DotProduct(tvec, pvec) * invDet;
			if (u < 0.0 || u > 1.0)
				return false;

			qvec = this._utils.CrossProduct(tvec, edge1);
			float v = this._utils.DotProduct(dir, qvec) * invDet;
			if (v < 0.0 || u + v > 1.0)
				return false;
			if (getIntersectPoint) {
				Point3f p1 = new Point3f();
				Point3f p2 = new Point3f();
				Point3f p3 = new Point3f();
				// The point is rebuilt from the weights, with w = 1 - u - v for vert0. For
				// example, u = 0.2 and v = 0.3 give 0.5*vert0 + 0.2*vert1 + 0.3*vert2.
				float w = 1 - u - v; p1.X = w * vert0.X; p1.Y = w * vert0.Y; p1.Z = w * vert0.Z;
				p2.X = u * vert1.X; p2.Y = u * vert1.Y; p2.Z = u * vert1.Z;
				p3.X = v * vert2.X; p3.Y = v * vert2.Y; p3.Z = v * vert2.Z;
				intersectPoint.X = p1.X + p2.X + p3.X; intersectPoint.Y = p1.Y + p2.Y + p3.Y; intersectPoint.Z = p1.Z + p2.Z + p3.Z;
			}
			return true;
		}
	}


}
