/*
 * Holds a WPF view and its view model for one named selection set that can be recorded, replayed
 * or deleted. At construction the view model builds a SelectionSetData with the collection's next
 * default name and the current selection mode, then hands it to AddSelectionSetMaybe. REC captures
 * the current selection into it; when the collection accepts the set, the panel singleton gets a
 * new SelectionSetSingleView. PLAY reapplies the stored selection, and DELETE removes the set from
 * the collection and then tells the panel to drop this view model.
 */
using ClayKernel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RhinoWindows.Input;
using Gumballs;

namespace Clay4Rhino.SelectionSets
{
    /// <summary>
    /// Interaction logic for NamedSetControl.xaml
    /// </summary>
    public partial class SelectionSetView
    {
        public SelectionSetView()
        {
            InitializeComponent();
        }
    }

    class SelectionSetViewModel : INotifyPropertyChanged
    {
        private SelectionSetData _selection;
        private string _setName;
        private bool _enablePlay;
        private bool _enableDelete;

        public SelectionSetViewModel()
        {
            // The mode is only a starting value here, because every successful REC overwrites it
            // with the mode current at that moment.
            _selection = new SelectionSetData(SelectionService.Collection.NextDefaultName(), SelectionCallback.Instance.SelectionMode);
            // Going through the setter rather than the field writes the name into _selection and
            // raises SetName for the binding.
            SetName = _selection.Name;

            SelectionService.Collection.AddSelectionSetMaybe(_selection);


        }
        public event PropertyChangedEventHandler PropertyChanged;


       

        /// <summary>
        /// Each read builds a new DelegateCommand wrapping OnRec; PLAY and DELETE below work the
        /// same way.
        /// </summary>
        public ICommand REC
        {
            get { return new DelegateCommand(OnRec); }
        }

        public ICommand PLAY
        {
            get { return new DelegateCommand(OnPlay); }
        }

        public ICommand DELETE
        {
            get { return new DelegateCommand(OnDelete); }
        }


        public string SetName
        {
            get { return _setName; }
            set
            {
                _selection.Name = value;
                // The field is read back from _selection rather than from value, so the bound text
                // always matches what the data object holds.
                _setName = _selection.Name;

                
                OnPropertyChanged("SetName");
            }

        }

        
        public bool EnableDelete
        {
            get { return _enableDelete; }
            set
            {
                _enableDelete = value;
                OnPropertyChanged("EnableDelete");
            }
        }

        public bool EnablePlay
        {
            get { return _enablePlay; }
            set
            {

                _enablePlay = value;
                OnPropertyChanged("EnablePlay");
            }
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }


        #region Private Commands

        private void OnRec()
        {

                
                         
            // If capture fails, the method returns early, so the mode and both button states stay
            // unchanged.
            if (!SelectionService.CaptureSelection(_selection))
                return;

            _selection.Mode = SelectionCallback.Instance.SelectionMode;

            // A fresh row is added to the panel only when the collection accepts the set.
            if (SelectionService.Collection.TryToAddSelection(_selection))
                UI.RhinoPanels.SelectionSetsControlWpf.GetInstance()
                .AddSelectionSetView(new SelectionSetSingleView());


            // Play and delete are enabled after any successful capture, even when
            // TryToAddSelection returned false.
            EnablePlay = true;
            EnableDelete = true;
        }

        private void OnPlay()
        {
            // A failed apply disables PLAY, and only a later successful REC enables it again.
            if (!SelectionService.ApplySelection(_selection))
                EnablePlay = false;

        }

        private void OnDelete()
        {
            SelectionService.Collection.Remove(_selection);

            // The set leaves the collection before the panel is told, so the panel acts on an
            // already removed set.
            UI.RhinoPanels.SelectionSetsControlWpf.GetInstance().OnDelete(this);
        }

        #endregion
    }
}
