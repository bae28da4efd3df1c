/*
 * Builds a 395 by 40 viewport toolbar of eleven buttons. Each button pairs an icon, a click
 * handler, a horizontal offset and a predicate the toolbar can query for the button's state.
 * Clicks either run a script through RunScriptHelper or call ClaySetSelectionMode directly. The
 * predicates read live state from GumballController, SelectionCallback.Instance or ClaySettings.
 * The class keeps no state of its own, so highlighting follows whatever those shared objects
 * report.
 */
#pragma warning disable 1591

namespace Gumballs
{
	using System;
	using System.Text;
	using System.Drawing;
	using ClayKernel;
	using Clay4Rhino;
	using Clay4Rhino.App;
	using static Clay4Rhino.App.Settings;
	using Clay4Rhino.Commands;
	using Rhino;
	using Rhino.Collections;
	using Rhino.Commands;
	using Rhino.Display;
	using Rhino.DocObjects;
	using Rhino.Geometry;
	using Rhino.Input.Custom;
	using Rhino.PlugIns;
	using Rhino.UI;
	using Rhino.UI.Controls;
	using Toolbar;
	using IXVANOR;
	
	
	internal class ViewportModeToolbar : ViewportToolbar
	{
		
		/// <summary>
		/// Offsets step by 35 within a group and by 40 between groups. That gives 0 to 105 for
		/// gumball options, 145 to 250 for selection modes, then 290, 330 and 365. The last button
		/// starts 30 pixels before the 395-pixel width ends. Moving or adding an item means the
		/// offsets and the width must be changed together.
		/// </summary>
		public ViewportModeToolbar() : 
				base(new System.Drawing.Size(395, 40))
		{
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_GUMBALLMODE_MOVE), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnMoveModeClick), 0, new ToolbarActiveItem.IsActive(this.IsMoveMode)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_GUMBALLMODE_ROTATE), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnRotateModeClick), 35, new ToolbarActiveItem.IsActive(this.IsRotateMode)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_GUMBALLMODE_SCALE), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnScaleModeClick), 70, new ToolbarActiveItem.IsActive(this.IsScaleMode)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_CLAYOO_VIEWPORT_GUMBALL_MULTIPLE), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnMultipleGumballClick), 105, new ToolbarActiveItem.IsActive(this.IsMultipleGumball)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_SELECTIONMODE_VERTEX), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnVertexSelectionClick), 145, new ToolbarActiveItem.IsActive(this.IsVertexSelection)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_SELECTIONMODE_EDGE), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnEdgeSelectionClick), 180, new ToolbarActiveItem.IsActive(this.IsEdgeSelection)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_SELECTIONMODE_FACE), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnFaceSelectionClick), 215, new ToolbarActiveItem.IsActive(this.IsFaceSelection)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_SELECTIONMODE_OBJECT), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnObjectSelectionClick), 250, new ToolbarActiveItem.IsActive(this.IsObjectSelection)));
			this.Items.Add(new ToolbarActiveItem(new DisplayBitmap(ImageResources.ICO_CLAYOO_VIEWPORT_HOTKEYS), default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnHotkeysClick), 290, new ToolbarActiveItem.IsActive(this.IsHotkeysActive)));
			// The two toggles use ToolbarStateItem. They pass null for the single image and give
			// two bitmaps instead, along with the predicate that reports which state is current.
			this.Items.Add(new ToolbarStateItem(null, default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnToggleSmoothModeCageClick), 330, new DisplayBitmap(ImageResources.ICO_CLAYOO_VIEWPORT_TOGGLE_SUBD_CAGE), new DisplayBitmap(ImageResources.ICO_CLAYOO_VIEWPORT_TOGGLE_SUBD_SMOOTH), new ToolbarActiveItem.IsActive(this.IsSmoothModeCage)));
			this.Items.Add(new ToolbarStateItem(null, default(System.Drawing.Rectangle), new ToolbarItem.ExecuteDelegate(this.OnToggleDisplayModeClick), 365, new DisplayBitmap(ImageResources.ICO_DISPLAYMODE_BASIC), new DisplayBitmap(ImageResources.ICO_DISPLAYMODE_SMOOTH), new ToolbarActiveItem.IsActive(this.IsSmoothDisplayMode)));
		}
		
		private bool IsSmoothDisplayMode()
		{
			// Reads the dominant visualization of the current selection rather than a stored
			// setting. The button therefore reflects the selected objects, not the last click.
			return (SelectionCallback.Instance.DominantVisualization == ClayKernel.VisualizationMode.Smooth);
		}
		
		private bool IsSmoothModeCage()
		{
			return Clay4Rhino.App.Settings.ClaySettings.SmoothModeCage;
		}
		
		private void OnToggleSmoothModeCageClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.Commands.ClaySetViewMode.ToggleSmoothModeCage();
		}
		
		private void OnToggleDisplayModeClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			// Unlike the other script buttons, this one passes true and repeats the same string
			// table entry as its third argument, where the others pass false and an empty string.
			Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(9517), true, StringTable.GetString(9517));
		}
		
		private bool IsMoveMode()
		{
			// The mode mapping is not in button order. Move corresponds to OptionC, rotate to
			// OptionA and scale to OptionB. Swapping these values would highlight the wrong
			// button.
			return (GumballController.Mode == OptionKind.OptionC);
		}
		
		private void OnMoveModeClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			// The gumball buttons change mode only through a script, so the highlight updates only
			// once that script has set GumballController.Mode.
			Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(17808), false, "");
		}
		
		private bool IsMultipleGumball()
		{
			return GumballController.IsMultipleGumball;
		}
		
		private void OnMultipleGumballClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(17857), false, "");
		}
		
		private bool IsRotateMode()
		{
			return (GumballController.Mode == OptionKind.OptionA);
		}
		
		private void OnRotateModeClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(17902), false, "");
		}
		
		private bool IsScaleMode()
		{
			return (GumballController.Mode == OptionKind.OptionB);
		}
		
		private void OnScaleModeClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(17955), false, "");
		}
		
		private bool IsHotkeysActive()
		{
			// When there is no hotkeys object, the button shows as inactive instead of
			// dereferencing null.
			if ((SelectionCallback.Instance.Hotkeys != null))
			{
				return SelectionCallback.Instance.Hotkeys.IsHooking;
			}
			return false;
		}
		
		private void OnHotkeysClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.App.RunScriptHelper.Run(StringTable.GetString(18006), false, "");
		}
		
		private bool IsEdgeSelection()
		{
			return (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Edge);
		}
		
		private void OnEdgeSelectionClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			// Selection buttons call ClaySetSelectionMode directly instead of running a script.
			// Their predicates read SelectionCallback.Instance.SelectionMode, so a button lights
			// up only if applying the mode is reflected there.
			Clay4Rhino.Commands.ClaySetSelectionMode.Instance.ApplySelectionMode(ClayKernel.SelectionMode.Edge);
		}
		
		private bool IsFaceSelection()
		{
			return (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Face);
		}
		
		private void OnFaceSelectionClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.Commands.ClaySetSelectionMode.Instance.ApplySelectionMode(ClayKernel.SelectionMode.Face);
		}
		
		private bool IsObjectSelection()
		{
			return (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Object);
		}
		
		private void OnObjectSelectionClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.Commands.ClaySetSelectionMode.Instance.ApplySelectionMode(ClayKernel.SelectionMode.Object);
		}
		
		private bool IsVertexSelection()
		{
			return (SelectionCallback.Instance.SelectionMode == ClayKernel.SelectionMode.Vertex);
		}
		
		private void OnVertexSelectionClick(Rhino.UI.MouseCallbackEventArgs e)
		{
			Clay4Rhino.Commands.ClaySetSelectionMode.Instance.ApplySelectionMode(ClayKernel.SelectionMode.Vertex);
		}
	}
}
#pragma warning restore 1591
