/*
 * Manages the shared texture library as a list of 50×50 thumbnails. Users add textures through a
 * file dialog or by dropping files, and delete the selected items. Each texture is identified by
 * its name, which is taken from the file name without its extension. A file whose name already
 * exists in the library is not added. After every change, RefreshTextures clears the list and the
 * image list and reloads both from the library, so the view mirrors the library rather than being
 * edited in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EmbossOptions;
using LocalizationGlobal.Localization;
using Rhino;
using RhinoEmboss.Kernel;

namespace RhinoEmboss.Commands.Emboss.Selectors
{
  public class TextureManagerControl : UserControl
  {
    /// <summary>
    /// Images are keyed by texture name, and each list item refers to its thumbnail through that
    /// same key.
    /// </summary>
    private readonly ImageList Images;
    private IContainer components = null;
    private DevComponents.DotNetBar.Controls.ListViewEx listViewEx1;
    private DevComponents.DotNetBar.ButtonX btnDel;
    private DevComponents.DotNetBar.ButtonX btnAdd;

    public TextureManagerControl()
    {
      InitializeComponent();
      Images = new ImageList();
      listViewEx1.LargeImageList = Images;
      listViewEx1.LargeImageList.ImageSize = new Size(50, 50);
      listViewEx1.Scrollable = true;
    }

    public void RefreshTextures()
    {
      Images.Images.Clear();
      listViewEx1.Items.Clear();
      // Returns with an empty list when there is no library or no texture collection.
      if (EmbossContext.Instance.TextureLibrary == null || EmbossContext.Instance.TextureLibrary.Textures == null) return;

      foreach (Texture texture in EmbossContext.Instance.TextureLibrary.Textures)
      {
        Images.Images.Add(texture.Name, texture.Bitmap);
        // The item text and the image key are both the texture name; btnDel_Click later deletes by
        // this text.
        listViewEx1.Items.Add(texture.Name, texture.Name);
      }
    }

    private void listViewEx1_DragEnter(object sender, DragEventArgs e)
    {
      // Accepts a copy for any dragged data; non-file data is not filtered out here.
      e.Effect = DragDropEffects.Copy;
    }

    private void listViewEx1_DragDrop(object sender, DragEventArgs e)
    {
      int totalFilesNumber = 0;
      int totalFilesNumberAdded = 0;
      List<string> listFilesNotAdded = new List<string>();

      // Each dropped path is looked up by its bare file name, so "C:\tex\wood.png" is checked as
      // "wood". A path goes into the not-added list when that name already exists or AddNewTexture
      // returns false.
      foreach (string path in (string[])e.Data.GetData(DataFormats.FileDrop, false))
      {
        totalFilesNumber++;
        string sNameFile = Path.GetFileNameWithoutExtension(path);
        if (!EmbossContext.Instance.TextureLibrary.ExistByName(sNameFile))
        {
          if (EmbossContext.Instance.TextureLibrary.AddNewTexture(path))
            totalFilesNumberAdded++;
          else listFilesNotAdded.Add(path);
        }
        else listFilesNotAdded.Add(path);
      }

      // The success message appears only if every dropped file was added. Otherwise, each rejected
      // path is listed on its own line.
      if (totalFilesNumber == totalFilesNumberAdded)
      {
        MessageBox.Show(string.Format("{0} {1} {2}", Localize.sCongratulations, totalFilesNumber, Localize.sFiles_added_to_the_library), Localize.sRhinoEmboss);
      }
      else
      {
        string notAddedText = string.Empty;
        foreach (string path in listFilesNotAdded) notAddedText = notAddedText + path + "\r\n";

        MessageBox.Show(string.Format("{0}\r\n{1}", Localize.sAll_the_files_are_added_except, notAddedText), Localize.sRhinoEmboss);
      }

      RefreshTextures();
    }

    private void btnAdd_Click(object sender, EventArgs e)
    {
      OpenFileDialog openFileDialog = new OpenFileDialog
      {
        Filter = Localize.sImage_FilesjpggifbmppngjpegAll_Files,
        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures),
        FilterIndex = 1,
        Title = Localize.sSelect_a_texture
      };

      if (openFileDialog.ShowDialog() != DialogResult.OK)
      {
        return;
      }

      string sNameFile = openFileDialog.FileName;
      if (string.IsNullOrEmpty(sNameFile)) return;

      // A duplicate name is skipped silently. The list is refreshed only after an add is
      // attempted, whatever AddNewTexture returns.
      if (!EmbossContext.Instance.TextureLibrary.ExistByName(Path.GetFileNameWithoutExtension(sNameFile)))
      {
        EmbossContext.Instance.TextureLibrary.AddNewTexture(sNameFile);
        RefreshTextures();
      }
    }

    private void btnDel_Click(object sender, EventArgs e)
    {
      if (EmbossContext.Instance.TextureLibrary == null || EmbossContext.Instance.TextureLibrary.Textures == null) return;

      ListView.SelectedListViewItemCollection selectedElements = listViewEx1.SelectedItems;
      if (selectedElements.Count == 0) return;

      foreach (ListViewItem item in selectedElements)
      {
        // This relies on the item text being the library's texture name, as set by
        // RefreshTextures.
        EmbossContext.Instance.TextureLibrary.DeleteByName(item.Text);
      }

      // The viewports are redrawn after deleting and before the list is rebuilt.
      RhinoDoc.ActiveDoc.Views.Redraw();
      RefreshTextures();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null) components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      listViewEx1 = new DevComponents.DotNetBar.Controls.ListViewEx();
      btnDel = new DevComponents.DotNetBar.ButtonX();
      btnAdd = new DevComponents.DotNetBar.ButtonX();
      SuspendLayout();
      // 
      // listViewEx1
      // 
      listViewEx1.AllowDrop = true;
      listViewEx1.Border.Class = "ListViewBorder";
      listViewEx1.Border.CornerType = DevComponents.DotNetBar.eCornerType.Square;
      listViewEx1.DisabledBackColor = Color.Empty;
      listViewEx1.Location = new Point(0, 0);
      listViewEx1.Name = "listViewEx1";
      listViewEx1.Size = new Size(392, 410);
      listViewEx1.TabIndex = 1;
      listViewEx1.UseCompatibleStateImageBehavior = false;
      listViewEx1.DragDrop += listViewEx1_DragDrop;
      listViewEx1.DragEnter += listViewEx1_DragEnter;
      // 
      // btnDel
      // 
      btnDel.AccessibleRole = AccessibleRole.PushButton;
      btnDel.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
      btnDel.Image = IconResources.ICO_TRASH1;
      btnDel.Location = new Point(33, 414);
      btnDel.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
      btnDel.Name = "btnDel";
      btnDel.Size = new Size(27, 26);
      btnDel.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      btnDel.TabIndex = 64;
      btnDel.Click += btnDel_Click;
      // 
      // btnAdd
      // 
      btnAdd.AccessibleRole = AccessibleRole.PushButton;
      btnAdd.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
      btnAdd.Image = IconResources.ICO_ADD;
      btnAdd.Location = new Point(0, 414);
      btnAdd.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
      btnAdd.Name = "btnAdd";
      btnAdd.Size = new Size(27, 26);
      btnAdd.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
      btnAdd.TabIndex = 63;
      btnAdd.Click += btnAdd_Click;
      // 
      // TextureManagerControl
      // 
      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      Controls.Add(btnDel);
      Controls.Add(btnAdd);
      Controls.Add(listViewEx1);
      Name = "TextureManagerControl";
      Size = new Size(392, 446);
      ResumeLayout(false);
    }
  }
}
