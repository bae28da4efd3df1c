/*
 * Named ring region with a table of sizes keyed by name. Only Name and Sizes take part in
 * data-contract serialization. Icon is not serialized and is filled in after loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static Clay4Rhino.App.Settings;

namespace Clay4Rhino.UI.CustomUserControls.RingRegion
{
    [DataContract]
    public class RingRegion
    {
        private System.Windows.Media.Imaging.BitmapImage _icon;
        private string _name;
        private Dictionary<string, double> _size;

        public RingRegion(string regionName)
        {
            Sizes = new Dictionary<string, double>();

            Name = regionName;


            if (regionName.Contains("TwistedCone"))
            {
                regionName = regionName.Replace("TwistedCone", "Conicality");
            }
        }

        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public Dictionary<string, double> Sizes
        {
            get { return _size; }
            set { _size = value; }
        }

    }
}
