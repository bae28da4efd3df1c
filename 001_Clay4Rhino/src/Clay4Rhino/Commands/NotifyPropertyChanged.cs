/*
 * Base for view models that raise PropertyChanged by name; handlers such as
 * ClayVerticesWeights.OnPropertyChanged ignore changes made while FalseEvent is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Clay4Rhino.Commands
{
	public abstract class NotifyPropertyChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public bool FalseEvent;
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void RaisePropertyChangedEvent(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
