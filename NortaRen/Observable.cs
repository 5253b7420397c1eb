/*
 * Raises PropertyChanged named after an enum value, using its number as an index into the enum's
 * names.
 */
using System;
using System.ComponentModel;

namespace NortaRen
{
	public class Observable< T > : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;
		static readonly string[] PropertyNames = Enum.GetNames(typeof(T));

		protected void OnPropertyChanged( T name )
		{
			PropertyChangedEventHandler? handler = this.PropertyChanged;
			if (handler != null)
			{
				// Unconvertible values keep int.MinValue and, like out-of-range values, raise no
				// event.
				int num = int.MinValue; try { num = Convert.ToInt32(name); } catch {}
				if (num > -1 && num < PropertyNames.Length) {
					handler(this, new PropertyChangedEventArgs(
					 	PropertyNames[ num ]
					));
				}
			}
		}
	}
}
