using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace LightMVVM.Helpers
{
	/// <summary>
	/// Base for objects that tell bindings of their changes; the property is named by a lambda, so
	/// RaisePropertyChanged(() => Name) raises "Name".
	/// </summary>
	[Serializable]
	public abstract class NotificationObject : INotifyPropertyChanged
	{
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> action)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(((MemberExpression)action.Body).Member.Name));
		}
	}
}
