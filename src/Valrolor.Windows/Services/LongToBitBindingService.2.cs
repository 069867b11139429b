using System.Windows;
using Valrolor.Common;

namespace Valrolor.Windows.Services
{
   /// <summary>
   /// Binding service used to convert a long value to a bit in 
	/// the long value. This is mainly used when dealing with byte array
	/// lists that represent register.
   /// </summary>
	public class LongToBitBindingService : DependencyObject
	{
		#region Private fields
		/// <summary>
		/// The flag is static, so it is shared by every element using this service. It is raised
		/// only for the span of one Value update.
		/// </summary>
		private static bool _isValueChangeing = false;
		#endregion Private fields

		#region Dependency properties

		#region Value
		/// <summary>
		/// Dependency property to value to look at
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			 DependencyProperty.RegisterAttached("Value", typeof(long), typeof(LongToBitBindingService),
				  new PropertyMetadata(0L, handleValueChanged));

		/// <summary>
		/// Gets the value for the attached dependency property
		/// </summary>
		/// <param name="obj">Object to get value from</param>
		/// <returns>Value getting checked</returns>
		public static long GetValue(DependencyObject obj)
		{
			return (long)obj.GetValue(ValueProperty);
		}

		/// <summary>
		/// Sets the value for the attached dependency property
		/// </summary>
		/// <param name="obj">Object to set value on</param>
		/// <param name="value">Value to set</param>
		public static void SetValue(DependencyObject obj, long value)
		{
			obj.SetValue(ValueProperty, value);
		}
		#endregion Value

		#region IsChecked
		/// <summary>
		/// Dependency property to bit value result
		/// </summary>
		public static readonly DependencyProperty IsCheckedProperty =
			 DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(LongToBitBindingService),
				  new PropertyMetadata(false, handleIsCheckedChanged));

		/// <summary>
		/// Gets the value for the attached dependency property
		/// </summary>
		/// <param name="obj">Object to get value from</param>
		/// <returns>Value getting checked</returns>
		public static bool GetIsChecked(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsCheckedProperty);
		}

		/// <summary>
		/// Sets the value for the attached dependency property
		/// </summary>
		/// <param name="obj">Object to set value on</param>
		/// <param name="value">Value to set</param>
		public static void SetIsChecked(DependencyObject obj, bool value)
		{
			obj.SetValue(IsCheckedProperty, value);
		}
		#endregion IsChecked

		#region BitIndex
		/// <summary>
		/// Dependency property to bit index
		/// </summary>
		public static readonly DependencyProperty BitIndexProperty =
			 DependencyProperty.RegisterAttached("BitIndex", typeof(int), typeof(LongToBitBindingService),
				  new PropertyMetadata(handleBitIndexChanged));

		/// <summary>
		/// Gets the value for the attached dependency property
		/// </summary>
		/// <param name="obj">Object to get value from</param>
		/// <returns>Value getting checked</returns>
		public static int GetBitIndex(DependencyObject obj)
		{
			return (int)obj.GetValue(BitIndexProperty);
		}

		/// <summary>
		/// Sets the value for the attached dependency property
		/// </summary>
		/// <param name="obj">Object to set value on</param>
		/// <param name="value">Value to set</param>
		public static void SetBitIndex(DependencyObject obj, int value)
		{
			obj.SetValue(BitIndexProperty, value);
		}
		#endregion BitIndex

		#endregion Dependency properties

		#region Event handler

		/// <summary>
		/// Called when the value is changed
		/// </summary>
		/// <param name="sender">Object that triggered change</param>
		/// <param name="args">Event arguments</param>
		private static void handleValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// The flag stops handleIsCheckedChanged from writing Value back while IsChecked is
			// being brought in line with a new Value.
			_isValueChangeing = true;
			SetIsChecked(sender, BitOperations.IsBitSet(GetValue(sender), GetBitIndex(sender)));
			_isValueChangeing = false;
		}

		/// <summary>
		/// Handles updating of IsChecked property
		/// </summary>
		/// <param name="sender">Calling object</param>
		/// <param name="args">Event argument</param>
		private static void handleIsCheckedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// This is skipped while Value is being applied, since IsChecked is then only
			// reflecting it.
			if (_isValueChangeing)
			{
				return;
			}
			// Only the one bit changes, and all other bits of the current Value are kept. Setting
			// Value runs handleValueChanged, which sets IsChecked to the value it already has.
			long value = GetValue(sender);
			BitOperations.SetBit(ref value, GetBitIndex(sender), GetIsChecked(sender));
			SetValue(sender, value);
		}

		/// <summary>
		/// Handles when the bit index has changed
		/// </summary>
		/// <param name="sender">Calling object</param>
		/// <param name="args">Event argument</param>
		private static void handleBitIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			// A new index re-reads IsChecked from the current Value, and Value keeps its bits.
			// With no BitIndex set, the index is the int default of 0.
			SetIsChecked(sender, BitOperations.IsBitSet(GetValue(sender), GetBitIndex(sender)));
		}
		#endregion Event handler
	}
}
