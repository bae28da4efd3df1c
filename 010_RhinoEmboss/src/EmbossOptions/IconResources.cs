namespace EmbossOptions
{
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;

  /// <summary>
  /// Icons of the emboss buttons and dialogs. Their art is missing: each is a blank, transparent
  /// placeholder image of the button size, made once and shared.
  /// </summary>
  internal class IconResources
  {
    private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
    private static Icon icon;

    internal IconResources()
    {
    }

    private static Bitmap Get(string name)
    {
      // The lock keeps two first calls for one name from both adding it, since Add throws on a
      // duplicate key.
      lock (images)
      {
        if (!images.TryGetValue(name, out Bitmap bitmap))
        {
          bitmap = new Bitmap(24, 24);
          // Every caller gets this same Bitmap for a name, so disposing it affects every user.
          images.Add(name, bitmap);
        }
        return bitmap;
      }
    }

    internal static Bitmap ICO_ADD => Get(nameof(ICO_ADD));
    internal static Bitmap ICO_BUTTON_CANCEL => Get(nameof(ICO_BUTTON_CANCEL));
    internal static Bitmap ICO_BUTTON_HELP => Get(nameof(ICO_BUTTON_HELP));
    internal static Bitmap ICO_BUTTON_OK => Get(nameof(ICO_BUTTON_OK));
    internal static Bitmap ICO_MODE_CORE => Get(nameof(ICO_MODE_CORE));
    internal static Bitmap ICO_MODE_IMAGE => Get(nameof(ICO_MODE_IMAGE));
    internal static Bitmap ICO_MODE_MIRROR => Get(nameof(ICO_MODE_MIRROR));
    internal static Bitmap ICO_MODE_NOTHICKNESS => Get(nameof(ICO_MODE_NOTHICKNESS));
    internal static Bitmap ICO_MODE_THICKNESS => Get(nameof(ICO_MODE_THICKNESS));
    internal static Bitmap ICO_REMOVE => Get(nameof(ICO_REMOVE));
    internal static Bitmap ICO_TRASH1 => Get(nameof(ICO_TRASH1));
    internal static Bitmap ReliefAdd => Get(nameof(ReliefAdd));
    internal static Bitmap ReliefRecompute => Get(nameof(ReliefRecompute));
    internal static Bitmap ReliefSettingsKey => Get(nameof(ReliefSettingsKey));
    internal static Bitmap ReliefVisibleOff => Get(nameof(ReliefVisibleOff));
    internal static Bitmap ReliefVisibleOn => Get(nameof(ReliefVisibleOn));
    internal static Bitmap Relief_NewProjectIco => Get(nameof(Relief_NewProjectIco));
    internal static Bitmap off => Get(nameof(off));
    internal static Bitmap on => Get(nameof(on));

    /// <summary>The emboss window icon: a blank 16 x 16 icon.</summary>
    internal static Icon RhinoEmboss
    {
      get
      {
        if (icon == null)
        {
          // An .ico file holding one 16 x 16, 32-bit image with all pixels transparent.
          MemoryStream stream = new MemoryStream();
          BinaryWriter writer = new BinaryWriter(stream);
          // The size is 40 header bytes, plus 16 × 16 × 4 = 1024 pixel bytes, plus 16 rows × 4
          // bytes of 1-bit mask = 64, for 1128 in all.
          int imageSize = 40 + 16 * 16 * 4 + 16 * 4;
          // These are reserved 0, type 1 for icon, and one image.
          writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
          // These are width 16, height 16, 0 palette colours and a reserved byte.
          writer.Write((byte)16); writer.Write((byte)16); writer.Write((byte)0); writer.Write((byte)0);
          // These are one plane, 32 bits per pixel, the image size, and the offset 22, which is
          // the 6-byte header plus one 16-byte entry.
          writer.Write((short)1); writer.Write((short)32); writer.Write(imageSize); writer.Write(22);
          // The height is written as 32 because the bitmap header counts the colour rows and the
          // mask rows together.
          writer.Write(40); writer.Write(16); writer.Write(32); writer.Write((short)1); writer.Write((short)32);
          writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
          // All-zero pixels have alpha 0, which makes them transparent.
          writer.Write(new byte[16 * 16 * 4 + 16 * 4]);
          // The stream is rewound so Icon reads it from the start.
          stream.Position = 0;
          icon = new Icon(stream);
        }
        return icon;
      }
    }
  }
}
