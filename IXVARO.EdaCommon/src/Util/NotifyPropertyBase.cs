namespace IXVARO.EdaCommon.Util;

using System.ComponentModel;
using System.Runtime.CompilerServices;

/// <summary>
/// Base for objects that tell bound views when one of their properties changed. RaisePropertyChanged
/// with no argument names the calling property; null (or an empty name) means every property changed.
/// </summary>
public abstract class NotifyPropertyBase : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;

	protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
