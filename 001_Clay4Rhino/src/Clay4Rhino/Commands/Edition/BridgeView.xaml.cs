using System;
using System.Windows;
using System.Windows.Controls;
using Clay4Rhino.App;
using Clay4Rhino.UI;
using Clay4Rhino.UI.CustomUserControls;
using Gumballs;

namespace Clay4Rhino.Commands.Edition
{
    /// <summary>
    /// Interaction logic for BridgeView.xaml
    /// </summary>
    public class BridgeView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.TextBlock ModeLabel;
        internal System.Windows.Controls.ComboBox ModeComboBox;
        internal Clay4Rhino.UI.CustomUserControls.TextBoxSegment SegmentTextBox;
        internal Clay4Rhino.UI.CustomUserControls.ByCurveView ByCurveEditor;
        private bool _contentLoaded;

        public BridgeView(BridgeViewModel dataContext)
        {
            this.InitializeComponent();
            ResourcesLoader.AddResources(this);
            this.DataContext = dataContext;
            ByCurveEditor.DataContext = dataContext;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ModeComboBox.SelectedIndex == -1)
            {
                var viewModel = (BridgeViewModel)DataContext;
                ModeComboBox.SelectedItem =
                    EnumerateExtension.GetDescriptions(((object)viewModel.BridgeMode).GetType(), viewModel.BridgeMode)[0];
            }
            if (ByCurveEditor != null)
            {
                if (ModeComboBox.SelectedIndex != 1)
                {
                    ByCurveEditor.IsEnabled = false;
                    ModeLabel.IsEnabled = false;
                }
                else
                {
                    ByCurveEditor.IsEnabled = true;
                    ModeLabel.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.GetString(12609), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type delegateType, string handler)
        {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        /// <summary>
        /// Connect
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.ModeLabel = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 2:
                    this.ModeComboBox = ((System.Windows.Controls.ComboBox)(target));
                    this.ModeComboBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_SelectionChanged);
                    return;
                case 3:
                    this.SegmentTextBox = ((global::Clay4Rhino.UI.CustomUserControls.TextBoxSegment)(target));
                    return;
                case 4:
                    this.ByCurveEditor = ((Clay4Rhino.UI.CustomUserControls.ByCurveView)(target));
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
