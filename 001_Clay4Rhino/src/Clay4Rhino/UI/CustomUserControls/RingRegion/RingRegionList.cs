/*
 * Ring region list with a loader that builds one region from each .json file in the user folder's
 * RingRegions directory. Each region gets a .png icon of the same base name when one exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.IO;

namespace Clay4Rhino.UI.CustomUserControls.RingRegion
{
    public class RingRegionList : List<RingRegion>
    {
        /// <summary>The name of the region, and of the size, that the user sets by hand.</summary>
        public const string Custom = "Custom";

        public RingRegionList()
        {
        }

        public RingRegionList(IEnumerable<RingRegion> input)
            : base(input)
        {
        }

        public static RingRegionList LoadRingRegions()
        {
            var ringRegionList = new RingRegionList();
            var ringRegionsFolder = Path.Combine(App.Settings.ClaySettings.UserFolder, "RingRegions");
            // A missing folder yields an empty list rather than an error.
            if (Directory.Exists(ringRegionsFolder))
            {
                foreach (var file in Directory.EnumerateFiles(ringRegionsFolder))
                {
                    // The comparison is case-sensitive, so a file ending in ".JSON" is skipped.
                    if (Path.GetExtension(file) != ".json") continue;
                    // The file is read as UTF-16 (Encoding.Unicode), and the same encoding is
                    // passed to the parser.
                    var ringRegion = IXVANOR.Json.Parser.Parse<RingRegion>(File.ReadAllText(file, System.Text.Encoding.Unicode), System.Text.Encoding.Unicode, false);

                    // For example, "Band.json" pairs with "Band.png" in the same folder; without
                    // it Icon stays null.
                    var imageFile = Path.ChangeExtension(file, ".png");
                    if (File.Exists(imageFile))
                    {
                        var bitmap = new BitmapImage(new Uri(imageFile));
                        ringRegion.Icon = bitmap;
                    }
                    ringRegionList.Add(ringRegion);
                }
            }

            return ringRegionList;
        }
    }
}
