using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EmbossOptions;
using Localization = LocalizationGlobal.Localization;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoEmboss.Commands.Emboss;
using RhinoEmboss.Commands.Emboss.Selectors;
using RhinoEmboss.Properties;
using RhinoEmboss.UI.Controls;
using RhinoApp = Rhino.RhinoApp;

namespace RhinoEmboss.Commands
{
    /// <summary>
    /// This is the main command that sets up the various System.Windows.Forms.
    /// The 'Guid' attribute is what .NET uses to construct a new installation id for the plug-in.
    /// </summary>
    [Guid( "DDE6BFAA-58CA-468D-9C9D-7546322049BA" )]
    public sealed class RhinoEmbossCmd : Command
    {
        /// <summary>
        /// Set by the constructor; holds the single command instance the host creates.
        /// </summary>
        private static RhinoEmbossCmd _rhinoEmbossCmd;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RhinoEmbossCmd()
        {
            // Rhino only creates one instance of each command class defined in a
            // plug-in, so it is safe to store a refence in a static property.
            _rhinoEmbossCmd = this;
        }

        /// <summary>
        /// The only instance of this command.
        /// </summary>
        public static RhinoEmbossCmd TheCommand
        {
            get
            {
                return _rhinoEmbossCmd;
            }
        }
        /// <returns>
        /// The name of the command.
        /// </returns>
        /// <remarks>
        /// <para>This method will not be called until your plug-in has been loaded.</para>
        /// <para>The name you provide can be overridden by the user is some environments.
        /// For example, in Rhino if there is already a command with the name you provide,
        /// then your command name will have an integer appended to it to make it unique.
        /// This is to help preserve command.</para>
        /// <para>No two commands in the same plug-in can have the same English command name.
        /// In other words, you cannot provide a ClayEmboss and a _CLAYEMBOSS command.</para>
        /// </remarks>

        public override string EnglishName
        {
            get
            {
                // Fixed English name used for scripting, independent of the user interface
                // language.
                return Localization.Common._ClayEmboss;
            }
        }
        public override string LocalName
        {
            get
            {
                // Name shown to the user in the current interface language.
                return Localization.Localize._ClayEmboss;
            }
        }

        /// <summary>
        /// Command entry point.
        /// </summary>
        /// <param name="doc">The active RhinoDocument.</param>
        /// <param name="mode">The command mode (interactive or scripted).</param>
        /// <returns>Result.Success, Result.Failure, Result.Cancel</returns>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // check license
            if (EmbossContext.Instance.Manager == null || !((HostManager)EmbossContext.Instance.Manager).GetValidToUse())
            {
                return Result.Failure;
            }

            // run 64-bit only
            if (IntPtr.Size == 4)
            {
                MessageBox.Show(Localization.Localize.sRhinoEmbossRunsOnlyOnRhinoceros64bit, 
                                Localization.Localize.sRhinoEmboss,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return Result.Failure;
            }

            // if the main rhinoemboss control is already open, stop
            RhinoEmbossControl currentControl = RhinoEmbossControl.GetCurrentControl();

            if (currentControl != null)
            {
                RhinoEmbossUserControl rhinoEmbossControl = null;
                // The panel hosts at most the first child as its active user control; an empty
                // panel means nothing has been created yet.
                if (currentControl.Controls.Count > 0)
                {
                    rhinoEmbossControl = (RhinoEmbossUserControl)currentControl.Controls[0];
                }

                if (rhinoEmbossControl != null)
                {
                    // if main UserControl has already been created, don't do anything
                    if (rhinoEmbossControl.GetType() == typeof(RhinoEmbossMainUserControl))
                        return Result.Failure;
                }
            }

            // try to create a EmbossControl for a selected object
            RhinoObject selectedObject = null;
            List<RhinoObject> objs = 
                new List<RhinoObject>(RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, false));

            bool foundTextObject = false;
            // Only a single selected object can pick the project directly; with zero or several
            // selected, the document is searched for existing projects instead.
            if (objs.Count == 1)
            {
                if (objs[0].ObjectType == ObjectType.Mesh || objs[0].ObjectType == ObjectType.Brep)
                {
                    RhinoObject rhinoObject = objs[0];
                    if (rhinoObject != null)
                    {
                        GeometryBase geometryBase = rhinoObject.Geometry;
                        if (geometryBase != null)
                        {
                            // The text-info key in the geometry's user dictionary marks an object
                            // as an emboss project; a Mesh or Brep without it falls through to the
                            // project search.
                            if (geometryBase.UserDictionary.ContainsKey(Settings.Default.keyTextInfo))
                            {
                                selectedObject = rhinoObject;
                                foundTextObject = true;
                            }
                        }
                    }
                }
            }

            // check if a project has already been opened
            if (!foundTextObject)
            {
                ObjectEnumeratorSettings enumSettings = new ObjectEnumeratorSettings();
                enumSettings.HiddenObjects = true;
                enumSettings.ObjectTypeFilter = ObjectType.Brep | ObjectType.Mesh;

                // Collects every Brep or Mesh in the document, hidden ones included, whose
                // geometry carries the text-info key; a non-empty result means a project already
                // exists and the selector is offered instead of the settings dialog.
                List<RhinoObject> prevTextObjects = new List<RhinoObject>(doc.Objects.GetObjectList(enumSettings).ToList().Where<RhinoObject>(obj => obj.ObjectType == ObjectType.Mesh || obj.ObjectType == ObjectType.Brep).Where<RhinoObject>(obj => obj.Geometry.UserDictionary != null).Where<RhinoObject>(obj => obj.Geometry.UserDictionary.ContainsKey(Settings.Default.keyTextInfo)));

                if (prevTextObjects.Any())
                {
                    // check if a ProjectSelector is open
                    if ( ProjectSelectorThrower.IsOpen )
                        return Result.Failure;

                    // let user pick an existing project via the project selector
                    bool oKPressed;
                    RhinoObject existingTextObject = ProjectSelectorThrower.OpenSelector(prevTextObjects, out oKPressed);

                    // Closing the selector without OK cancels the command with no other change.
                    if (!oKPressed)
                        return Result.Cancel;

                    // A null object with OK pressed means the user chose no existing project, so
                    // the settings dialog is shown to start a new one.
                    if (existingTextObject == null)
                        ShowMainForm();
                    else
                        CreateEmbossControl(existingTextObject);

                    return Result.Success;
                }
                else
                {
                    EmbossContext.ShowPanel();
                    currentControl = RhinoEmbossControl.GetCurrentControl();
                    if (currentControl == null)
                        return Result.Failure;

                    RhinoEmbossUserControl rhinoEmbossControl = null;
                    if (currentControl.Controls.Count > 0)
                    {
                        rhinoEmbossControl = (RhinoEmbossUserControl)currentControl.Controls[0];
                    }

                    // The settings dialog opens only while the panel does not already host the
                    // main emboss control.
                    if (rhinoEmbossControl == null || rhinoEmbossControl.GetType() != typeof(RhinoEmbossMainUserControl))
                    {
                        // A closed form is disposed and cannot be shown again, so a disposed
                        // dialog is dropped and a new one created below.
                        if (settings != null)
                            if (settings.IsDisposed)
							{
                                settings = null;
							}

                        if (settings == null)
                        {
                            settings = new ProjectSettingsDlg(false);
                        }

                        // Calling Show only when hidden keeps an open dialog from being re-shown
                        // and leaves a single settings window per command instance.
                        if (!settings.Visible)
                        {
                            settings.Show(RhinoApp.MainWindow());
                        }
                    }
                }
            }
            else
            {
                // has an emboss project selected: use it
                CreateEmbossControl(selectedObject);

                return Result.Success;
            }

            return Result.Success;
        }

        /// <summary>
        /// Kept across runs of the command so repeated invocations reuse one settings dialog while
        /// it is still alive.
        /// </summary>
        private ProjectSettingsDlg settings;

        private void ShowMainForm()
        {
            if (settings == null)
            {
                settings = new ProjectSettingsDlg(false);
            }

            // Replaces a dialog that was closed since the last run, since Show on a disposed form
            // throws.
            if (settings.IsDisposed)
            {
                settings = new ProjectSettingsDlg(false);
            }

            if (!settings.Visible)
            {
                settings.Show(RhinoApp.MainWindow());

                if(settings != null)
                    if (settings.IsDisposed)
                    {
                        settings = null;
                    }

                if (settings == null)
                {
                    settings = new ProjectSettingsDlg(false);
                }

                if (!settings.Visible)
                {
                    settings.Show(RhinoApp.MainWindow());
                }
            }
        }

        private void CreateEmbossControl(RhinoObject rhinoObject)
        {
			// The panel is shown first so that GetCurrentControl can find its host control.
			EmbossContext.ShowPanel();

			RhinoEmbossControl currentControl = RhinoEmbossControl.GetCurrentControl();
			if (currentControl == null)
				return;

			RhinoEmbossUserControl rhinoEmbossControl = null;
			if (currentControl.Controls.Count > 0)
			{
				rhinoEmbossControl = (RhinoEmbossUserControl)currentControl.Controls[0];
			}

			// Any other user control in the panel is killed and swapped for a main control bound
			// to the given object; an existing main control is left untouched.
			if (rhinoEmbossControl == null || rhinoEmbossControl.GetType() != typeof(RhinoEmbossMainUserControl))
			{
				if (rhinoEmbossControl != null)
					rhinoEmbossControl.KillControl(true);

				RhinoEmbossMainUserControl rhinoEmbossMain = new RhinoEmbossMainUserControl(rhinoObject);
				rhinoEmbossMain.Dock = System.Windows.Forms.DockStyle.Fill;
				// Size is copied from the host so the new control starts at full size before
				// docking takes effect.
				rhinoEmbossMain.Height = currentControl.Height;
				rhinoEmbossMain.Width = currentControl.Width;
				currentControl.Controls.Add(rhinoEmbossMain);
				
			}
		}

		// get video card support information
		[DllImport( "opengl32.dll", EntryPoint = "glGetString" )]
		public static extern IntPtr GetString( int name );

    }
}
