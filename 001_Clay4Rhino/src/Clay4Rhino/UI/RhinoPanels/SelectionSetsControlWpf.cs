using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms.Integration;
using Clay4Rhino.SelectionSets;

namespace Clay4Rhino.UI.RhinoPanels
{
    /// <summary>
    /// The Rhino panel of the selection sets: one row per set, the last one empty, ready to record.
    /// </summary>
    [Guid("b4e14053-4039-47c2-b610-36647ee9fef1")]
    public class SelectionSetsControlWpf : ElementHost
    {
        private static SelectionSetsControlWpf _instance;
        private readonly SelectionSetView _view;

        public SelectionSetsControlWpf()
        {
            _view = new SelectionSetView();
            Child = _view;
            _instance = this;
        }

        public static Guid Id => typeof(SelectionSetsControlWpf).GUID;

        /// <summary>The panel Rhino created last; null before Rhino opens it.</summary>
        public static SelectionSetsControlWpf GetInstance() => _instance;

        /// <summary>Replaces every row with the given one.</summary>
        public void SetContent(UIElement row)
        {
            _view.SelectionPanel.Children.Clear();
            AddSelectionSetView(row);
        }

        public void AddSelectionSetView(UIElement row)
        {
            _view.SelectionPanel.Children.Add(row);
        }

        /// <summary>Drops the row bound to the deleted set.</summary>
        internal void OnDelete(SelectionSetViewModel viewModel)
        {
            var row = _view.SelectionPanel.Children.OfType<FrameworkElement>().FirstOrDefault(r => r.DataContext == viewModel);
            if (row != null)
                _view.SelectionPanel.Children.Remove(row);
        }
    }
}
