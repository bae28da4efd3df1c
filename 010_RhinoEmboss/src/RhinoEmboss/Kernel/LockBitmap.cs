namespace RhinoEmboss.Kernel
{
  using System;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Runtime.InteropServices;
  using LocalizationGlobal.Localization;

  /// <summary>
  /// Copies bitmap rows into a packed byte array. Call LockBits before pixel access and UnlockBits
  /// afterwards; edits reach the bitmap only on UnlockBits.
  /// </summary>
  public class LockBitmap
  {
    private readonly Bitmap source;
    private BitmapData bitmapData;
    private IntPtr Iptr = IntPtr.Zero;
    private byte[] pixels;
    private int depth;
    private int width;
    private int height;

    public LockBitmap(Bitmap source)
    {
      this.source = source;
    }

    public byte[] Pixels
    {
      get
      {
        return this.pixels;
      }

      set
      {
        this.pixels = value;
      }
    }

    public int Depth
    {
      get
      {
        return this.depth;
      }

      private set
      {
        this.depth = value;
      }
    }

    public int Width
    {
      get
      {
        return this.width;
      }

      private set
      {
        this.width = value;
      }
    }

    public int Height
    {
      get
      {
        return this.height;
      }

      private set
      {
        this.height = value;
      }
    }

    // Lock bitmap data
    public void LockBits()
    {
      try
      {
        // get width and height
        this.Width = this.source.Width;
        this.Height = this.source.Height;
        int pixelCount = this.width * this.height;
        Rectangle lockBitmap = new Rectangle(0, 0, this.width, this.height);
        this.depth = Image.GetPixelFormatSize(this.source.PixelFormat);
        // Other depths are rejected before the bitmap is locked.
        if (!(this.depth == 8 || this.depth == 24 || this.depth == 32))
        {
          throw new ArgumentException(Localize.sOnly_8_minus_24_minus_and_32_minus_bit_images_are_supported);
        }

        // Lock bitmap and return bitmap data
        this.bitmapData = this.source.LockBits(lockBitmap, ImageLockMode.ReadWrite, this.source.PixelFormat);
        int step = this.depth / 8;
        // Rows are packed without stride padding. Example: width 10 at 24 bpp gives 30 bytes per
        // row, while Stride may be 32.
        this.pixels = new byte[pixelCount * step];
        this.Iptr = this.bitmapData.Scan0;
        // Copy data from pointer to array
        int rowBytes = this.width * step;
        for (int y = 0; y < this.height; y++)
        {
          // Copied row by row because Stride can exceed the packed row length.
          Marshal.Copy(IntPtr.Add(this.Iptr, y * this.bitmapData.Stride), this.pixels, y * rowBytes, rowBytes);
        }
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    // Unlock bitmap data
    public void UnlockBits()
    {
      try
      {
        // Copy data from byte array to pointer
        int rowBytes = this.width * (this.depth / 8);
        for (int y = 0; y < this.height; y++)
        {
          // Writes back with the same packing used in LockBits.
          Marshal.Copy(this.pixels, y * rowBytes, IntPtr.Add(this.Iptr, y * this.bitmapData.Stride), rowBytes);
        }

        // Unlock bitmap data
        this.source.UnlockBits(this.bitmapData);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    // Get the color of the specified pixel
    public Color GetPixel(int x, int y)
    {
      Color clr = Color.Empty;
      // Get color components count
      int cCount = this.depth / 8;

      // Get start index of the specified pixel
      int i = ((y * this.width) + x) * cCount;
      // Only the end of the buffer is checked; x past the width reads from the next row.
      if (i > this.pixels.Length - cCount)
      {
        throw new IndexOutOfRangeException();
      }

      if (this.depth == 32)
      {
        // For 32 bpp get Red, Green, Blue and Alpha
        byte b = this.pixels[i];
        byte g = this.pixels[i + 1];
        byte r = this.pixels[i + 2];
        clr = Color.FromArgb(this.pixels[i + 3], r, g, b);
      }

      if (this.depth == 24)
      {
        // For 24 bpp get Red, Green and Blue
        byte b = this.pixels[i];
        byte g = this.pixels[i + 1];
        clr = Color.FromArgb(this.pixels[i + 2], g, b);
      }

      if (this.depth == 8)
      {
        // For 8 bpp get color value (Red, Green and Blue values are the same)
        byte c = this.pixels[i];
        // The byte is read as a gray level; the palette is not consulted.
        clr = Color.FromArgb(c, c, c);
      }

      return clr;
    }

    // Set the color of the specified pixel
    public void SetPixel(int x, int y, Color color)
    {
      // Get color components count
      int cCount = this.depth / 8;

      // Get start index of the specified pixel
      int i = ((y * this.width) + x) * cCount;
      if (this.depth == 32)
      {
        // For 32 bpp set Red, Green, Blue and Alpha
        this.pixels[i] = color.B;
        this.pixels[i + 1] = color.G;
        this.pixels[i + 2] = color.R;
        this.pixels[i + 3] = color.A;
      }

      if (this.depth == 24)
      {
        // For 24 bpp set Red, Green and Blue
        this.pixels[i] = color.B;
        this.pixels[i + 1] = color.G;
        this.pixels[i + 2] = color.R;
      }

      if (this.depth == 8)
      {
        // For 8 bpp set color value (Red, Green and Blue values are the same)
        this.pixels[i] = color.B;
      }
    }
  }
}
