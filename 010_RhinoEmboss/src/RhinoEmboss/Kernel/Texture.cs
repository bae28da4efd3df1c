/*
 * Loads an image file into memory and keeps it together with its path, a short name and its pixel
 * size. All four values are set once in the constructor and exposed as plain settable properties,
 * so later setters do not keep them in step.
 */
namespace RhinoEmboss.Kernel
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    public class Texture
    {
        #region Fields
        Bitmap bitmap;
        string fileName;
        string name;
        Size size;
        #endregion Fields
        #region Constructor
        /// <summary>
        /// Texture loaded from an image file
        /// </summary>
        /// <param name="fileName">Path of the image file</param>
        public Texture(string fileName)
        {
            FileName = fileName;
            // Drops the directory and extension, so "textures/wood.png" gives "wood".
            Name = Path.GetFileNameWithoutExtension(fileName);
            // The image is copied into a second Bitmap and the file-backed one disposed, so GDI+
            // releases its lock on the file.
            Bitmap bm = new Bitmap(fileName);
            Bitmap = new Bitmap(bm);
            bm.Dispose();
            Size = bitmap.Size;
        }
        #endregion Constructor
        #region Properties
        public String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Bitmap size in pixels
        /// </summary>
        public Size Size
        {
            get { return size; }
            set { size = value; }
        }

        /// <summary>
        /// Bitmap of the texture
        /// </summary>
        public System.Drawing.Bitmap Bitmap
        {
            get { return bitmap; }
            set { bitmap = value; }
        }
        #endregion Properties
    }

}
