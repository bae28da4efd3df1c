/*
 * Holds the plug-in's shared state as one lazily created instance: folder paths, the brush,
 * texture and stamp libraries, the OpenGL material, the current project and a library manager. The
 * first read of Instance constructs the context, which creates the OpenGL material. It then runs
 * Initialize, which loads settings, derives the folder paths, creates the three libraries and
 * subscribes to new-document events. Each new Rhino document then tears down the embossing panel's
 * user control. Static helpers open and close that panel, and WriteLog appends to an existing log
 * file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;

using RhinoEmboss.Kernel;
using RhinoEmboss.Kernel.Libraries;
using RhinoEmboss.UI.Controls;

namespace EmbossOptions
{
  internal class EmbossContext
  {
    #region statics

    /// <summary>
    /// Set only by Instance; it stays null until the first access.
    /// </summary>
    static EmbossContext _instance;
    /// <summary>
    /// User data path
    /// <para>C:\Users\(User)\AppData\Roaming\RhinoEmboss</para>
    /// </summary>
    string _userFolder;
    /// <summary>
    /// The shared folders sit under the versioned appDataFolder, while the matching private fields
    /// sit under UserFolder.
    /// </summary>
    public string sharedProfilesFolder;
    public string sharedTexturesFolder;
    public string sharedStampsFolder;

    /// <summary>
    /// ApplicationData path with Version
    /// <para>C:\Users\(User)\AppData\Roaming\RhinoEmboss\(Major.Minor)</para>
    /// </summary>
    public string appDataFolder;
    /// <summary>
    /// Initialize does not assign this, so it is null until set; WriteLog then formats it as an
    /// empty string.
    /// </summary>
    internal System.Version PluginVersion;

    string _profilesFolder;
    string _texturesFolder;
    string _stampsFolders;
    string _LogFilePath;

    /// <summary>
    /// RhinoEmboss Project module
    /// </summary>
    EmbossProject _EmbossProject;
    /// <summary>
    /// Brushes Library module
    /// </summary>
    BrushLibrary _BrushLibrary;
    /// <summary>
    /// Textures Library module
    /// </summary>
    TexturesLibrary _TextureLibrary;
    /// <summary>
    /// Stamps Library module
    /// </summary>
    StampLibrary _StampsLibrary;
    /// <summary>
    /// OpenGl module
    /// </summary>
    RhinoEmboss.Kernel.OpenGL.OpenGLMaterial _OpenGLMaterial;

    LibraryManager _Manager;

    internal EmbossContext()
    {
      OpenGLMaterial = new RhinoEmboss.Kernel.OpenGL.OpenGLMaterial();
    }

    /// <summary>Get the only instance of the emboss context.</summary>
    internal static EmbossContext Instance
    {
      get
      {
        if ( _instance == null )
        {
          _instance = new EmbossContext();
          // Initialize runs after the field is assigned, so any code it reaches that reads
          // Instance gets this same object instead of building another.
          _instance.Initialize();
        }
        return _instance;
      }
    }

    internal EmbossProject Project
    {
      get { return _EmbossProject; }
      set { _EmbossProject = value; }
    }
    internal BrushLibrary BrushLibrary
    {
      get { return _BrushLibrary; }
      set { _BrushLibrary = value; }
    }
    internal TexturesLibrary TextureLibrary
    {
      get { return _TextureLibrary; }
      set { _TextureLibrary = value; }
    }
    internal StampLibrary StampsLibrary
    {
      get { return _StampsLibrary; }
      set { _StampsLibrary = value; }
    }
    internal string ProfilesFolder
    {
      get { return _profilesFolder; }
      set { _profilesFolder = value; }
    }
    internal string StampsFolder
    {
      get { return _stampsFolders; }
      set { _stampsFolders = value; }
    }
    internal string TexturesFolder
    {
      get { return _texturesFolder; }
      set { _texturesFolder = value; }
    }
    internal string UserFolder
    {
      get { return _userFolder; }
      set { _userFolder = value; }
    }
    internal string LogFilePath
    {
      get { return _LogFilePath; }
      set { _LogFilePath = value; }
    }
    internal RhinoEmboss.Kernel.OpenGL.OpenGLMaterial OpenGLMaterial
    {
      get { return _OpenGLMaterial; }
      set { _OpenGLMaterial = value; }
    }
    internal LibraryManager Manager
    {
      get { return _Manager; }
      set { _Manager = value; }
    }

    /// <summary>
    /// Open emboss panel
    /// </summary>
    internal static void ShowPanel()
    {
      if ( !Panels.IsPanelVisible( RhinoEmbossControl.Id ) )
      {
        // When Rhino is headless or docking is unsupported, the panel is opened on its own;
        // otherwise it is opened as a sibling of the panel with the fixed id below.
        if ( Rhino.RhinoApp.IsRunningHeadless || !Rhino.UI.Docking.RhinoDocking.IsSupported )
        {
          Rhino.UI.Panels.OpenPanel( RhinoEmbossControl.Id );
        }
        else
        {
          Guid panelID = new Guid("3610bf83-047d-4f7f-93fd-163ea305b493");
          Rhino.UI.Panels.OpenPanelAsSibling( RhinoEmbossControl.Id, panelID );
        }
      }
    }

    /// <summary>
    /// Close emboss panel
    /// </summary>
    internal static void HidePanel()
    {
      Rhino.UI.Panels.ClosePanel( RhinoEmbossControl.Id );
    }

    internal void WriteLog( string logString )
    {
      // The localized header is used as a composite format string: argument 0 is the current time,
      // 1 is PluginVersion and 2 is the message.
      string text = string.Format( 
        RhinoEmboss.Kernel.EmbossPlugIn.Localization.HeaderLogText() + Environment.NewLine, 
        DateTime.Now, 
        EmbossContext.Instance.PluginVersion, 
        logString );
      // Nothing is written unless the log file already exists; this method never creates it.
      if ( EmbossContext.Instance.LogFilePath != null )
      {
        if ( File.Exists( EmbossContext.Instance.LogFilePath) )
        {
          File.AppendAllText( EmbossContext.Instance.LogFilePath, text );
        }
      }
    }  

    /// <summary>
    /// Leaves Project and Manager unset, so they stay null until assigned through their setters.
    /// </summary>
    protected void Initialize()
    {
      // Load user settings and set up library folders
      RhinoEmboss.Kernel.Settings.LoadValues();
      // Path.Combine keeps the trailing backslash, so ProfilesFolder becomes
      // <ApplicationData>\RhinoEmboss\Profiles and sharedProfilesFolder becomes
      // <ApplicationData>\RhinoEmboss\2.6\Profiles.
      UserFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), @"RhinoEmboss\" );
      appDataFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), @"RhinoEmboss\2.6\" );

      ProfilesFolder = Path.Combine( UserFolder, "Profiles" );
      sharedProfilesFolder = Path.Combine( appDataFolder, "Profiles" );
      TexturesFolder = Path.Combine( UserFolder, "Textures" );
      sharedTexturesFolder = Path.Combine( appDataFolder, "Textures" );
      StampsFolder = Path.Combine( UserFolder, "Stamps" );
      sharedStampsFolder = Path.Combine( appDataFolder, "Stamps" );
      LogFilePath = Path.Combine( UserFolder, "RhinoEmboss.log" );

      // Libraries modules
      BrushLibrary = new BrushLibrary();
      TextureLibrary = new TexturesLibrary();
      StampsLibrary = new StampLibrary();

      // From here on, each new document triggers OnRhinoDocNew.
      RhinoDoc.NewDocument += OnRhinoDocNew;
    }

    private void OnRhinoDocNew( object sender, DocumentEventArgs e )
    {
      // Tears down the embossing user control when a new document opens; it expects that control
      // to be the panel's first child and passes false to KillControl.
      RhinoEmbossControl ctrl = RhinoEmbossControl.GetCurrentControl();
      if ( ctrl != null )
      {
        if ( ctrl.Controls.Count > 0 )
        {
          RhinoEmbossUserControl emboss = (RhinoEmbossUserControl)ctrl.Controls[0];
          if ( emboss != null )
          {
            emboss.KillControl( false );
          }
        }
      }
    }

    #endregion statics

  }
}
