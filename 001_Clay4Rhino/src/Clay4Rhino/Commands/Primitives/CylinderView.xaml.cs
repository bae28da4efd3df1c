using Clay4Rhino.UI;
using Gumballs;
using System;
using System.Windows.Controls;

namespace Clay4Rhino.Commands.Primitives;
public class CylinderView : UserControl, System.Windows.Markup.IComponentConnector
{
	internal UI.CustomUserControls.TextBoxDistance RadiusBox;

	internal UI.CustomUserControls.TextBoxDistance HeightBox;

	internal UI.CustomUserControls.TextBoxSegment DivXBox;

	internal UI.CustomUserControls.TextBoxSegment DivYBox;

	private bool _contentLoaded;

    public CylinderView(CylinderViewModel model)
    {
        InitializeComponent();
        ResourcesLoader.AddResources(this);
        DataContext = model;
    }

    [System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			Uri resourceLocator = new Uri(StringTable.GetString(11638), UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocator);
		}
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	internal Delegate CreateDelegate(Type delegateType, string handler)
	{
		return Delegate.CreateDelegate(delegateType, this, handler);
	}

	[System.Diagnostics.DebuggerNonUserCode]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	[System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
		case 1:
			RadiusBox = (UI.CustomUserControls.TextBoxDistance)target;
			break;
		case 2:
			HeightBox = (UI.CustomUserControls.TextBoxDistance)target;
			break;
		case 3:
			DivXBox = (UI.CustomUserControls.TextBoxSegment)target;
			break;
		case 4:
			DivYBox = (UI.CustomUserControls.TextBoxSegment)target;
			break;
		default:
			_contentLoaded = true;
			break;
		}
	}
}
