/*
 * Holds the plug-in's display, smoothing, hotkey and analytics options as one process-wide
 * instance and stores them as JSON text through IXVANOR.Register. The ClaySettings getter builds
 * that instance on first use. It deserializes the stored text, or, when nothing usable is stored,
 * applies the defaults and saves them at once. Only members marked DataMember go into the JSON, so
 * the folders and Materials are rebuilt after each load and each copy. Materials is built from
 * ColorOver, ColorSelected and the two transparencies, and it reflects them only as of the last
 * RefreshMaterials call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Clay4Rhino.Materials;
using Rhino.Display;
using Rhino.PlugIns;
using System.Drawing;
using Gumballs;

namespace Clay4Rhino.App
{
    /// <summary>
    /// Class to manage settings
    /// </summary>
        
    [DataContract]
    [KnownType(typeof(Color))]
    public class Settings : IExtensibleDataObject
    {
        public const string RegFolder = "ClayooRhino6\\\\2";
        const string SettingsKey = "settings";
        /// <summary>
        /// Cached instance returned by ClaySettings; it stays null until the first read, and the
        /// ClaySettings setter can replace it.
        /// </summary>
        static Settings claySettings;
        bool analytics;
        Color colorBoundary;
        Color colorCrease;
        Color colorDefault;
        Color colorOver;
        Color colorSelected;
        Color colorSymmetryAxis;
        int customSmoothLevel;
        int edgeOverSize;
        int edgeSelectedSize;
        int edgeSize;
        /// <summary>
        /// Backing store for ExtensionData, which IExtensibleDataObject requires; both serializers
        /// below are created with extension data ignored.
        /// </summary>
        ExtensionDataObject extensionData;
        int hotkeyConfigActive;
        bool hotkeysActiveAtStart;
        /// <summary>
        /// Not a DataMember: RefreshMaterials rebuilds it from the colour values instead of it
        /// being stored.
        /// </summary>
        ClayConduitMaterials materials;
        int maxSmoothLevel;
        double mergeTolerance;
        int minSmoothLevel;
        int previewSmoothingLevel;
        bool releaseCandidate;
        int smoothLevel;
        bool smoothModeCage;
        double transparencyColorOver;
        double transparencyColorSelection;
        /// <summary>
        /// This field and pluginFolder are not serialized; InitFolders works them out from the
        /// machine's paths.
        /// </summary>
        string userFolder;
        int vertexOverSize;
        int vertexSelectedSize;
        int vertexSize;
        PointStyle vertexStyle;
        string pluginFolder;
        /// <summary>
        /// Copies every DataMember value and both folders from an existing instance. It then builds
        /// a new Materials from the copied colours, so the copy does not share that object with the
        /// source. ExtensionData is not copied.
        /// </summary>
        internal Settings(Settings settingsToCopy)
        {
            //copy of the existing settings
            ColorSymmetryAxis = settingsToCopy.ColorSymmetryAxis;
            ColorDefault = settingsToCopy.ColorDefault;
            ColorCrease = settingsToCopy.ColorCrease;
            ColorBoundary = settingsToCopy.ColorBoundary;
            ColorSelected = settingsToCopy.ColorSelected;
            ColorOver = settingsToCopy.ColorOver;
            TransparencyColorOver = settingsToCopy.TransparencyColorOver;
            TransparencyColorSelection = settingsToCopy.TransparencyColorSelection;
            Analytics = settingsToCopy.Analytics;
            VertexStyle = settingsToCopy.VertexStyle;
            VertexSize = settingsToCopy.VertexSize;
            VertexSelectedSize = settingsToCopy.VertexSelectedSize;
            VertexOverSize = settingsToCopy.VertexOverSize;
            EdgeSize = settingsToCopy.EdgeSize;
            EdgeSelectedSize = settingsToCopy.EdgeSelectedSize;
            EdgeOverSize = settingsToCopy.EdgeOverSize;
            MaxSmoothLevel = settingsToCopy.MaxSmoothLevel;
            MinSmoothLevel = settingsToCopy.MinSmoothLevel;
            CustomSmoothLevel = settingsToCopy.CustomSmoothLevel;
            MergeTolerance = settingsToCopy.MergeTolerance;
            SmoothLevel =settingsToCopy.SmoothLevel;
            PreviewSmoothingLevel = settingsToCopy.PreviewSmoothingLevel;
            ReleaseCandidate = settingsToCopy.ReleaseCandidate;
            SmoothModeCage = settingsToCopy.SmoothModeCage;
            HotkeyConfigActive = settingsToCopy.HotkeyConfigActive;
            HotkeysActiveAtStart = settingsToCopy.HotkeysActiveAtStart;
            UserFolder = settingsToCopy.UserFolder;
            PluginFolder = settingsToCopy.PluginFolder;
            RefreshMaterials();
        }
        /// <summary>
        /// Private and called only on the no-stored-settings path of ClaySettings. The JSON
        /// serializer does not run constructors, so loaded instances call InitFolders separately.
        /// </summary>
        Settings()
        {
            InitFolders();
        }

        /// <summary>
        /// Return clay settings.
        /// If not yet existing, this function create new default ones.
        /// </summary>
        public static Settings ClaySettings
        {
            get
            {
                if (claySettings == null)
                {
                   // Returns null when nothing is stored or the stored text is empty. Exceptions
                   // from ReadObject are not caught here, so they reach the caller and
                   // claySettings stays null.
                   claySettings = LoadSettingsFromRegister();

                    if (claySettings == null)
                    {
                        // SetDefaultSettings also saves the defaults, so the next session loads
                        // them instead of taking this branch again.
                        claySettings = new Settings();
                        claySettings.SetDefaultSettings();
                    }
                    else
                    {
                        // The deserialized object was created without its constructor, so without
                        // these calls the folders and Materials, which are never stored, would
                        // stay null.
                        claySettings.InitFolders();
                        claySettings.RefreshMaterials();
                    }
                }

                return claySettings;
            }

            // Assigning a new instance does not persist it; SaveSettingToRegister must be called
            // for that.
            set { claySettings = value; }
        }

        [DataMember]
        public bool Analytics
        {
            get { return analytics; }
            set { analytics = value; }
        }

        [DataMember]
        public Color ColorBoundary
        {
            get { return colorBoundary; }
            set { colorBoundary = value; }
        }

        [DataMember]
        public Color ColorCrease
        {
            get { return colorCrease; }
            set { colorCrease = value; }
        }

        [DataMember]
        public Color ColorDefault
        {
            get { return colorDefault; }
            set { colorDefault = value; }
        }

        [DataMember]
        public Color ColorOver
        {
            get { return colorOver; }
            set { colorOver = value; }
        }

        [DataMember]
        public Color ColorSelected
        {
            get { return colorSelected; }
            set { colorSelected = value; }
        }

        [DataMember]
        public Color ColorSymmetryAxis
        {
            get { return colorSymmetryAxis; }
            set { colorSymmetryAxis = value; }
        }
        [DataMember]
        public int CustomSmoothLevel
        {
            get { return customSmoothLevel; }
            set { customSmoothLevel = value; }
        }

        [DataMember]
        public int EdgeOverSize
        {
            get { return edgeOverSize; }
            set { edgeOverSize = value; }
        }

        [DataMember]
        public int EdgeSelectedSize
        {
            get { return edgeSelectedSize; }
            set { edgeSelectedSize = value; }
        }

        [DataMember]
        public int EdgeSize
        {
            get { return edgeSize; }
            set { edgeSize = value; }
        }

        /// <summary>
        /// Required by IExtensibleDataObject and not itself a DataMember.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            set { extensionData = value; }
            get { return extensionData; }
        }

        [DataMember]
        public int HotkeyConfigActive
        {
            get { return hotkeyConfigActive; }
            set { hotkeyConfigActive = value; }
        }

        [DataMember]
        public bool HotkeysActiveAtStart
        {
            get { return hotkeysActiveAtStart; }
            set { hotkeysActiveAtStart = value; }
        }

        /// <summary>
        /// Set by RefreshMaterials; assigning it directly leaves the colour and transparency
        /// properties unchanged.
        /// </summary>
        public ClayConduitMaterials Materials
        {
            get { return materials; }
            set { materials = value; }
        }

        [DataMember]
        public int MaxSmoothLevel
        {
            get { return maxSmoothLevel; }
            set { maxSmoothLevel = value; }
        }

        [DataMember]
        public double MergeTolerance
        {
            get { return mergeTolerance; }
            set { mergeTolerance = value; }
        }
        [DataMember]
        public int MinSmoothLevel
        {
            get { return minSmoothLevel; }
            set { minSmoothLevel = value; }
        }
        [DataMember]
        public int PreviewSmoothingLevel
        {
            get { return previewSmoothingLevel; }
            set { previewSmoothingLevel = value; }
        }

        [DataMember]
        public bool ReleaseCandidate
        {
            get { return releaseCandidate; }
            set { releaseCandidate = value; }
        }
        [DataMember]
        public int SmoothLevel
        {
            get { return smoothLevel; }
            set { smoothLevel = value; }
        }

        [DataMember]
        public bool SmoothModeCage
        {
            get { return smoothModeCage; }
            set { smoothModeCage = value; }
        }

        [DataMember]
        public double TransparencyColorOver
        {
            get { return transparencyColorOver; }
            set { transparencyColorOver = value; }
        }

        [DataMember]
        public double TransparencyColorSelection
        {
            get { return transparencyColorSelection; }
            set { transparencyColorSelection = value; }
        }

        public string UserFolder
        {
            get { return userFolder; }
            set { userFolder = value; }
        }
        [DataMember]
        public int VertexOverSize
        {
            get { return vertexOverSize; }
            set { vertexOverSize = value; }
        }

        [DataMember]
        public int VertexSelectedSize
        {
            get { return vertexSelectedSize; }
            set { vertexSelectedSize = value; }
        }

        [DataMember]
        public int VertexSize
        {
            get { return vertexSize; }
            set { vertexSize = value; }
        }
        [DataMember]
        public PointStyle VertexStyle
        {
            get { return vertexStyle; }
            set { vertexStyle = value; }
        }
        /// <summary>
        /// Internal and not a DataMember; InitFolders sets it from the executing assembly's
        /// location.
        /// </summary>
        internal string PluginFolder
        {
            get { return pluginFolder; }
            set { pluginFolder = value; }
        }
        /// <summary>
        /// Creates a new ClayConduitMaterials from ColorOver, ColorSelected, TransparencyColorOver
        /// and TransparencyColorSelection. Call it after changing any of these so that Materials
        /// matches the current values.
        /// </summary>
        public void RefreshMaterials()
        {
            Materials = new ClayConduitMaterials(ColorOver, ColorSelected, TransparencyColorOver, TransparencyColorSelection);
        }
        public void SaveSettingToRegister()
        {
            // The arguments mean: no extra known types, no limit on serialized items, extension
            // data ignored, ColorReplaceSurrogate as the data contract surrogate, and no type
            // hints in the output. They must match the serializer in LoadSettingsFromRegister, or
            // the saved text will not read back.
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(GetType(), new List<Type>()
                , int.MaxValue, true, new ColorReplaceSurrogate(), false);

            using (MemoryStream stream = new MemoryStream())
            {
              
                serializer.WriteObject(stream, this);

                // WriteObject leaves the position at the end of the stream; without rewinding, the
                // reader would return an empty string and that empty value would be saved.
                stream.Seek(0, SeekOrigin.Begin);

                // The JSON serializer writes UTF-8, which StreamReader reads by default.
                string profileString = new StreamReader(stream).ReadToEnd();

                // LoadSettingsFromRegister reads with the same two StringTable keys; changing the
                // keys on one side alone means saved settings are no longer found.
                IXVANOR.Register.SaveOnCu(StringTable.GetString(17670), StringTable.GetString(17701),  profileString);
            }
        }

        public void SetDefaultSettings()
        {
            // The three-argument FromArgb gives an opaque colour with alpha 255.
            ColorDefault = Color.FromArgb(24

            , 24, 24);

            // ColorOver and ColorSelected share one default colour, so in RefreshMaterials they
            // differ only by their transparencies, 0.4 and 0.95.
            ColorOver = Color.FromArgb(255, 78, 78);
            ColorSelected = Color.FromArgb(255, 78, 78);
            ColorCrease = Color.FromArgb(78, 202, 255);
            ColorBoundary = Color.FromArgb(255, 147, 252);
            ColorSymmetryAxis = Color.FromArgb(255, 195, 78);

            TransparencyColorOver = 0.4;
            TransparencyColorSelection = 0.95;

            VertexSize = 3;
            VertexOverSize = 5;
            VertexSelectedSize = 4;
            VertexStyle = PointStyle.ControlPoint;

            EdgeSize = 2;
            EdgeOverSize = 2;
            EdgeSelectedSize = 3;

            // The defaults keep MinSmoothLevel 1 ≤ SmoothLevel 3 ≤ MaxSmoothLevel 5. The setters
            // do not clamp, so other values are kept exactly as given.
            MaxSmoothLevel = 5;
            MinSmoothLevel = 1;
            SmoothLevel = 3;

            PreviewSmoothingLevel = 2;

            CustomSmoothLevel = 0;
            SmoothModeCage = false;

            MergeTolerance = 0.01;

            // This default depends on the machine: 1 when InputHelper reports a mouse wheel,
            // otherwise 0.
            HotkeyConfigActive = GetDefaultHotkeyConfig();
            HotkeysActiveAtStart = false;

            Analytics = true;
            ReleaseCandidate = false;

            // Materials is not part of the stored JSON, so saving before RefreshMaterials does not
            // change what is written.
            SaveSettingToRegister();

            RefreshMaterials();
        }

        private static Settings LoadSettingsFromRegister()
        {
            // Nothing is stored yet: returning null sends ClaySettings down the defaults path.
            if (!IXVANOR.Register.ExistsOnCu(StringTable.GetString(17670)))
            {
                return null;
            }

            string profileString = IXVANOR.Register.LoadOnCu(StringTable.GetString(17670), StringTable.GetString(17701));

            if (string.IsNullOrEmpty(profileString))
            {
                return null;
            }

            Settings CS = null;

            DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(Settings), new System.Collections.Generic.List<Type>(), int.MaxValue, true, new ColorReplaceSurrogate(), false);

            using (MemoryStream stream = new MemoryStream())
            {
                // The writer encodes UTF-8 by default, which matches what the serializer reads.
                // Flush moves the buffered text into the stream before rewinding; without it,
                // ReadObject would see no bytes.
                StreamWriter sw = new StreamWriter(stream);
                sw.Write(profileString);
                sw.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                // The result has null UserFolder, PluginFolder and Materials, because those are
                // not stored and no constructor runs; ClaySettings fills them in afterwards.
                CS = (Settings)js.ReadObject(stream);

            }
            return CS;
        }

        private int GetDefaultHotkeyConfig ()
        {
            if(InputHelper.IsMouseWheelPresent())
            return 1;
            return 0;
        }

        private void InitFolders()
        {

            // The folder name comes from the string table and is placed under the current user's
            // ApplicationData folder.
            string folderName = StringTable.GetString(17718);
            UserFolder = Path.Combine(System.
      Environment.
      GetFolderPath
      (System.
      Environment.SpecialFolder.ApplicationData), folderName);

            // Path.Combine with a single argument returns that argument unchanged, so this is just
            // the directory that holds the executing assembly.
            PluginFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().
    Location));

        }
    }

    /// <summary>
    /// Array form of a Color for serialization. The constructor and ToDrawingColor use the same A,
    /// R, G, B order, so a round trip returns the same channel values. For example,
    /// Color.FromArgb(255, 78, 78) becomes {255, 255, 78, 78}.
    /// </summary>
    [DataContract]
    class ColorReplace
    {
        [DataMember]
        internal uint[] Color;

        /// <summary>
        /// 
        /// </summary>
        /// <param name="colorToserialize"></param>
        internal ColorReplace(Color colorToserialize)
        {
            Color = new uint[] { colorToserialize.A, colorToserialize.R, colorToserialize.G, colorToserialize.B };
        }

        internal static Color ToDrawingColor(ColorReplace colorReplace)
        {
            // FromArgb throws ArgumentException if any element is above 255. Indexing throws if
            // the array has fewer than four elements.
            return System.Drawing.Color.FromArgb((int)colorReplace.Color[0], (int)colorReplace.Color[1], (int)colorReplace.Color[2], (int)colorReplace.Color[3]);
        }
    }
}
