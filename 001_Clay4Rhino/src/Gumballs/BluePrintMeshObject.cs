/*
 * Shows a blueprint box in Rhino: a six-faced mesh sized from the blueprint images, with each face
 * drawn using the texture of its view. Setting Parameters recomputes the bounds, then rebuilds the
 * box mesh, then rebuilds the display materials, and both the mesh and the materials read those
 * parameters. OnDraw draws only the faces that pass a camera-facing test and whose view has a
 * path. SaveToUserData tags the geometry and embeds the image paths and bytes in its user
 * dictionary. TryFromMesh spots that tag, and the matching constructor reads the paths back,
 * writing embedded images to temporary files when the original files are gone.
 */
using System;

namespace Gumballs
{
    using System.Runtime.InteropServices;
    using System.IO;
    using System.Drawing;

    using Rhino;
    using Rhino.Display;
    using Rhino.Geometry;
    using Rhino.DocObjects;
    using Rhino.DocObjects.Custom;
    using Rhino.Input.Custom;
    using System.Drawing.Imaging;

    using Clay4Rhino.DocObjects;

    internal class BluePrintMeshObject : CustomMeshObject
	{
        /// <summary>
        /// Key and value of the user-string tag that marks a blueprint mesh. The methods below
        /// write the same text as literals.
        /// </summary>
        internal const string ClayooBluePrints = "ClayooBluePrints";
		internal const string ClayooBluePrint = "ClayooBluePrint";
        /// <summary>
        /// Per-view display materials. They start untextured, and UpdateMaterials replaces each one
        /// whose path is set.
        /// </summary>
        private Rhino.Display.DisplayMaterial frontMaterial;
        private Rhino.Display.DisplayMaterial backMaterial;
        private Rhino.Display.DisplayMaterial topMaterial;
        private Rhino.Display.DisplayMaterial sideMaterial;
        /// <summary>
        /// Box built by BuildBoxMesh or adopted from a reloaded mesh; GetMesh returns it.
        /// </summary>
        private Rhino.Geometry.Mesh boxMesh;
		private Clay4Rhino.DocObjects.BluePrintParameters parameters;

		/// <summary>
		/// Threshold for the facing test in OnDraw: 90 degrees in radians.
		/// </summary>
		private const double HalfPi = Math.PI/2;

		public BluePrintMeshObject()
			: base(new Rhino.Geometry.Mesh())
		{
			parameters = new Clay4Rhino.DocObjects.BluePrintParameters();
			this.frontMaterial = new DisplayMaterial();
            this.backMaterial = new DisplayMaterial();
            this.topMaterial = new DisplayMaterial();
            this.sideMaterial = new DisplayMaterial();
			boxMesh = new Mesh();
		}

		/// <summary>
		/// With isValid false, the mesh only supplies a size. With isValid true, the mesh is taken
		/// as a saved blueprint whose user dictionary holds the image paths.
		/// </summary>
		public BluePrintMeshObject(Mesh mesh, bool isValid = false)
			: base(mesh)
		{ 
			this.frontMaterial = new DisplayMaterial();
			this.backMaterial = new DisplayMaterial();
			this.topMaterial = new DisplayMaterial();
			this.sideMaterial = new DisplayMaterial();

			if (!isValid)
			{
				// No bitmaps are set here, so ComputeBoundingBox returns early and the box is
				// built from the mesh's own bounds.
				Parameters = new BluePrintParameters { BoundingBox = mesh.GetBoundingBox(true) };
				return;
			}
			else
			{ 
				// The parameters field is still null at this point, which lets
				// LoadParametersFromUserData fill it. The given mesh then becomes the box instead
				// of a rebuilt one.
				LoadParametersFromUserData(mesh);
				bool isComputed = mesh.Normals.ComputeNormals();
				boxMesh = mesh;
				UpdateMaterials();
			}
		}

		public Clay4Rhino.DocObjects.BluePrintParameters Parameters 
		{
			get { return parameters; }
			set 
			{
				// The instance is kept, not copied. Later edits to it are visible here, but the
				// mesh and materials are rebuilt only when this setter runs again.
				parameters = value;
				bool isComputed = parameters.ComputeBoundingBox();
				BuildBoxMesh();
				UpdateMaterials();
			} 
		}

		/// <summary>
		/// Builds the box as six quads, each with four vertices of its own (24 in all), so computed
		/// normals stay flat per face. OnDraw relies on this face order: 0 is the min-Y side, 1
		/// max-X, 2 max-Y, 3 min-X, 4 min-Z and 5 max-Z. With this winding the face normals point
		/// into the box.
		/// </summary>
		public bool BuildBoxMesh()
		{
			BoundingBox bbox = parameters.BoundingBox;

			Point3d p00 = new Point3d(bbox.Min);
			Point3d p01 = new Point3d(bbox.Min.X, bbox.Min.Y, bbox.Max.Z);
			Point3d p10 = new Point3d(bbox.Max.X, bbox.Min.Y, bbox.Max.Z);
            Point3d p11 = new Point3d(bbox.Max.X, bbox.Min.Y, bbox.Min.Z);

            Point3d p02 = new Point3d(bbox.Min.X, bbox.Max.Y, bbox.Min.Z);
            Point3d p03 = new Point3d(bbox.Min.X, bbox.Max.Y, bbox.Max.Z);
            Point3d p12 = new Point3d(bbox.Max.X, bbox.Max.Y, bbox.Max.Z);
            Point3d p13 = new Point3d(bbox.Max.X, bbox.Max.Y, bbox.Min.Z);

			Mesh mesh = new Mesh();
			int idx = mesh.Vertices.Add(p00);
			int idx2 = mesh.Vertices.Add(p01);
			int idx3 = mesh.Vertices.Add(p10);
			int idx4 = mesh.Vertices.Add(p11);
			int f1 = mesh.Faces.AddFace(idx, idx2, idx3, idx4);

			idx = mesh.Vertices.Add(p11);
			idx2 = mesh.Vertices.Add(p10);
            idx3 = mesh.Vertices.Add(p12);
			idx4 = mesh.Vertices.Add(p13);
			int f2 = mesh.Faces.AddFace(idx, idx2, idx3, idx4);


            idx = mesh.Vertices.Add(p13);
            idx2 = mesh.Vertices.Add(p12);
            idx3 = mesh.Vertices.Add(p03);
            idx4 = mesh.Vertices.Add(p02);
			int f3 = mesh.Faces.AddFace(idx, idx2, idx3, idx4);

            idx = mesh.Vertices.Add(p02);
            idx2 = mesh.Vertices.Add(p03);
            idx3 = mesh.Vertices.Add(p01);
            idx4 = mesh.Vertices.Add(p00);
            int f4 = mesh.Faces.AddFace(idx, idx2, idx3, idx4);

            idx = mesh.Vertices.Add(p00);
            idx2 = mesh.Vertices.Add(p11);
            idx3 = mesh.Vertices.Add(p13);
            idx4 = mesh.Vertices.Add(p02);
            int f5 = mesh.Faces.AddFace(idx, idx2, idx3, idx4);

			idx = mesh.Vertices.Add(p01);
			idx2 = mesh.Vertices.Add(p03);
			idx3 = mesh.Vertices.Add(p12);
			idx4 = mesh.Vertices.Add(p10);
			int f6 = mesh.Faces.AddFace(idx, idx2, idx3, idx4);

			bool isComputed = mesh.Normals.ComputeNormals();

			// Texture coordinates come from a box mapping over the parameters' bounds. They are
			// set before the move below, so they follow the unmoved bounds.
			mesh.TextureCoordinates.Clear();
			bool textured = mesh.TextureCoordinates.SetTextureCoordinates (
            Rhino.Render.TextureMapping.CreateBoxMapping(Rhino.Geometry.Plane.WorldXY,
            new Rhino.Geometry.Interval (parameters.BoundingBox.Min.X, parameters.BoundingBox.Max.X),
            new Rhino.Geometry.Interval (parameters.BoundingBox.Min.Y, parameters.BoundingBox.Max.Y),
            new Rhino.Geometry.Interval (parameters.BoundingBox.Min.Z, parameters.BoundingBox.Max.Z),
            true
			));

			// Centres the box on the origin in X and Y while keeping its base height. A box from
			// (0,0,0) to (10,4,6) has centre (5,2,3); Z is zeroed, and the move by (-5,-2,0)
			// leaves it spanning (-5,-2,0) to (5,2,6).
			var center = mesh.GetBoundingBox(false).Center;
			center.Z = 0.0;
			mesh.Translate(Point3d.Origin - center);

			boxMesh = mesh;
			return true;
		}

		/// <summary>
		/// Builds the box only when none is stored. An existing box, even an empty one, is returned
		/// as it is.
		/// </summary>
		public Mesh GetMesh()
		{
			if (boxMesh == null)
			{ 
				bool isComputed = BuildBoxMesh();
			}
			return boxMesh;
		}

		/// <summary>
		/// The tag is written before the images. TryFromMesh later recognises a blueprint by this
		/// key and value alone.
		/// </summary>
		public void SaveToUserData()
		{ 
			Geometry.SetUserString("ClayooBluePrints", "ClayooBluePrint");
			StoreImagesInUserData();
		}

		public override string ShortDescription(bool plural)
		{
			if (!plural)
				return "ClayooBluePrint";

			return "ClayooBluePrints";
		}

		/// <summary>
		/// Succeeds only when the mesh carries the tag written by SaveToUserData. The new object
		/// then reloads its paths from the mesh's user dictionary.
		/// </summary>
		internal static bool TryFromMesh(Mesh mesh, out BluePrintMeshObject bluePrint)
		{
			bluePrint = null;

			string userString = mesh.GetUserString("ClayooBluePrints");
            if (userString == "ClayooBluePrint")
			{
				bluePrint = new BluePrintMeshObject (mesh, true);
			}

			return bluePrint != null;
		}

		/// <summary>
		/// Expects at least six faces in BuildBoxMesh order. Face normals are computed on the first
		/// draw if they are absent.
		/// </summary>
		protected override void OnDraw(Rhino.Display.DrawEventArgs e)
		{
			if (MeshGeometry.FaceNormals.Count == 0)
			{ 
				bool computed = MeshGeometry.FaceNormals.ComputeFaceNormals();
			}

            Vector3d direction = e.Viewport.CameraDirection;
            Vector3d normal3 = (Vector3d)MeshGeometry.FaceNormals[3];
            Vector3d normal2 = (Vector3d)MeshGeometry.FaceNormals[2];
            Vector3d normal1 = (Vector3d)MeshGeometry.FaceNormals[1];
            Vector3d normal0 = (Vector3d)MeshGeometry.FaceNormals[0];
            Vector3d normal4 = (Vector3d)MeshGeometry.FaceNormals[4];
            Vector3d normal5 = (Vector3d)MeshGeometry.FaceNormals[5];

            // A face passes when the camera direction is within 90 degrees of its reversed normal.
            // Since the normals point inward, a camera looking straight down (0,0,-1) gives 0
            // degrees for the bottom face 4, which is drawn, and 180 degrees for the top face 5,
            // which is skipped.
            double angle1 = Vector3d.VectorAngle(direction, -normal0);
            double angle2 = Vector3d.VectorAngle(direction, -normal2);
            double angle3 = Vector3d.VectorAngle(direction, -normal5);
            double angle4 = Vector3d.VectorAngle(direction, -normal4);
            double angle5 = Vector3d.VectorAngle(direction, -normal3);
            double angle6 = Vector3d.VectorAngle(direction, -normal1);

            bool front  = false;
            bool front2 = false;
            bool front3 = false;
            bool front4 = false;
            bool front5 = false;
            bool front6 = false;

            if (angle1 < HalfPi)
            {
                front = true;
            }
            if (angle2 < HalfPi)
            {
                front2 = true;
            }
            if (angle3 < HalfPi)
            {
                front3 = true;
            }
            if (angle4 < HalfPi)
            {
                front4 = true;
            }
            if (angle5 < HalfPi)
            {
                front5 = true;
            }
            if (angle6 < HalfPi)
            {
                front6 = true;
            }

			// A view is drawn only when its path is set. The side image goes on both X faces (3
			// and 1), the top image on both Z faces (5 and 4), the front image on face 2 and the
			// back image on face 0.
			if (!string.IsNullOrEmpty(parameters.SidePath))
			{
				if (front5)
				{
                    e.Display.DrawMeshShaded(MeshGeometry, sideMaterial, new int[] { 3 });
				}
				
				if (front6)
				{
                    e.Display.DrawMeshShaded(MeshGeometry, sideMaterial, new int[] { 1 });
				}
            }

			if (!string.IsNullOrEmpty(parameters.TopPath))
			{
				if (front3)
				{
                    e.Display.DrawMeshShaded(MeshGeometry, topMaterial, new int[] { 5 });

				}
				if (front4)
				{
                    e.Display.DrawMeshShaded(MeshGeometry, topMaterial, new int[] { 4 });

				}
            
            }

			if (!string.IsNullOrEmpty(parameters.FrontPath))
			{
				if (front2)
				{
                    e.Display.DrawMeshShaded(MeshGeometry, frontMaterial, new int[] { 2});
				}
            }

			if (!string.IsNullOrEmpty(parameters.BackPath))
			{
				if (front)
				{
				  e.Display.DrawMeshShaded(MeshGeometry, backMaterial, new int[] { 0 });
				}
            }

            base.OnDraw(e);

		}

		/// <summary>
		/// Takes the source's parameters reference, so both objects share one parameters instance.
		/// The setter then rebuilds this object's box and materials.
		/// </summary>
		protected override void OnDuplicate(RhinoObject source)
		{
			Parameters = ((BluePrintMeshObject)source).Parameters;
			base.OnDuplicate(source);
		}

        /// <summary>
        /// The stream is left open because a GDI+ bitmap loaded from a stream needs that stream for
        /// its lifetime.
        /// </summary>
        private static Bitmap BitmapFromBytes(byte[] array)
        {
            MemoryStream ms = new MemoryStream(array);
            var retVal = (Bitmap)Bitmap.FromStream(ms);
            retVal.Save(new MemoryStream(), ImageFormat.Bmp);
            return retVal;
        }

        /// <summary>
        /// Returns null for a null image; otherwise returns the image encoded as BMP.
        /// </summary>
        private static byte[] BytesFromBitmap(Bitmap image)
        {
            byte[] retVal = null;
            MemoryStream ms = new MemoryStream();
            if (image != null)
            {
            image.Save(ms, ImageFormat.Bmp);
            retVal = ms.ToArray();
            }
            return retVal;
        }

        /// <summary>
        /// Replaces only the materials whose path is set, so a view with an empty path keeps its
        /// previous material. Both texture sides get the same image, so the two-sided face shows it
        /// from either side.
        /// </summary>
        void UpdateMaterials()
		{
			if (!string.IsNullOrEmpty(parameters.BackPath))
			{ 
				backMaterial = new DisplayMaterial { IsTwoSided = true };
				bool frontSideSet = backMaterial.SetBitmapTexture(parameters.BackPath, true);
				bool backSideSet = backMaterial.SetBitmapTexture(parameters.BackPath, false);
			}
			
			if (!string.IsNullOrEmpty(parameters.TopPath))
			{
                this.topMaterial = new DisplayMaterial { IsTwoSided = true };
                bool frontSideSet = topMaterial.SetBitmapTexture(parameters.TopPath, true);
                bool backSideSet = topMaterial.SetBitmapTexture(parameters.TopPath, false);
			}
			
			if (!string.IsNullOrEmpty(parameters.FrontPath))
			{
                this.frontMaterial = new DisplayMaterial { IsTwoSided = true };
                bool frontSideSet = frontMaterial.SetBitmapTexture(parameters.FrontPath, true);
                bool backSideSet = frontMaterial.SetBitmapTexture(parameters.FrontPath, false);
			}
			if (!string.IsNullOrEmpty(parameters.SidePath))
			{
                this.sideMaterial = new DisplayMaterial { IsTwoSided = true };
                bool frontSideSet = sideMaterial.SetBitmapTexture(parameters.SidePath, true);
                bool backSideSet = sideMaterial.SetBitmapTexture(parameters.SidePath, false);
			}
		}

		/// <summary>
		/// Acts only while parameters is null, so it fills a fresh object once and never overwrites
		/// existing parameters. Front, Back, Top and Side are each handled the same way. The stored
		/// path is used when its file exists; otherwise embedded bytes under the matching Image
		/// key, if present, are written to a new temp file and that path is used. If there are no
		/// such bytes, the stored path is kept as it is.
		/// </summary>
		void LoadParametersFromUserData(Mesh mesh)
		{
			if (parameters == null)
			{
				// Only paths are loaded here, not bitmaps, so the mesh's own bounds stay as the
				// box.
				parameters = new Clay4Rhino.DocObjects.BluePrintParameters { BoundingBox = mesh.GetBoundingBox(true) };

				object front;
				Guid guid = Guid.NewGuid();
				if (mesh.UserDictionary.TryGetValue("Front", out front) && front != null)
				{
					parameters.FrontPath = front as string;
					if (!File.Exists(parameters.FrontPath))
					{
						object frontImage;
						if (mesh.UserDictionary.TryGetValue("FrontImage", out frontImage) && frontImage != null)
						{
							Bitmap bitmap = BitmapFromBytes((byte[])frontImage);
							// Each temp file gets its own GUID name, so the views do not overwrite
							// each other.
							parameters.FrontPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), guid.ToString() + ".png");
							bitmap.Save (parameters.FrontPath);
						}
					}
				}

				if (mesh.UserDictionary.TryGetValue("Back", out front) && front != null)
				{
					parameters.BackPath = front as string;
					if (!File.Exists(parameters.BackPath))
					{
						object backImage;
						if (mesh.UserDictionary.TryGetValue("BackImage", out backImage) && backImage != null)
						{
							Bitmap bitmap = BitmapFromBytes((byte[])backImage);
							parameters.BackPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
							bitmap.Save (parameters.BackPath);
						}
					}
				}
				if (mesh.UserDictionary.TryGetValue("Top", out front) && front != null)
				{
					parameters.TopPath = front as string;
					if (!File.Exists(parameters.TopPath))
					{
						object topImage;
						if (mesh.UserDictionary.TryGetValue("TopImage", out topImage) && topImage != null)
						{
							Bitmap bitmap = BitmapFromBytes((byte[])topImage);
							parameters.TopPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
							bitmap.Save (parameters.TopPath);
						}
					}
				}
				if (mesh.UserDictionary.TryGetValue("Side", out front) && front != null)
				{
					parameters.SidePath = front as string;
					if (!File.Exists(parameters.SidePath))
					{
						object sideImage;
						if (mesh.UserDictionary.TryGetValue("SideImage", out sideImage) && sideImage != null)
						{
							Bitmap bitmap = BitmapFromBytes((byte[])sideImage);
							parameters.SidePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
							bitmap.Save (parameters.SidePath);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores only the views whose file exists. Each one gets its path under the view name and
		/// its BMP bytes under the view name plus Image, which LoadParametersFromUserData reads
		/// back.
		/// </summary>
		void StoreImagesInUserData()
		{ 
			if (File.Exists(parameters.FrontPath))
			{
				Bitmap front = new Bitmap (parameters.FrontPath);
				bool frontSet = Geometry.UserDictionary.Set("Front", parameters.FrontPath);
				Geometry.UserDictionary.Set("FrontImage", BytesFromBitmap(front));
			}
			if (File.Exists(parameters.BackPath))
			{
				Bitmap front = new Bitmap (parameters.BackPath);
				bool backSet = Geometry.UserDictionary.Set("Back", parameters.BackPath);
				Geometry.UserDictionary.Set("BackImage", BytesFromBitmap(front));
			}
			if (File.Exists(parameters.TopPath))
			{
				Bitmap front = new Bitmap (parameters.TopPath);
                Geometry.UserDictionary.Set("Top", parameters.TopPath);
				bool topImageSet = Geometry.UserDictionary.Set("TopImage", BytesFromBitmap(front));
			}
			if (File.Exists(parameters.SidePath))
			{
				Bitmap front = new Bitmap (parameters.SidePath);
				bool sideSet = Geometry.UserDictionary.Set("Side", parameters.SidePath);
				bool sideImageSet = Geometry.UserDictionary.Set("SideImage", BytesFromBitmap(front));
			}
		}
	}
}
