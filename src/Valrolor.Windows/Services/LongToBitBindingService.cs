/*
 * Binds one bit of a long, chosen by BitIndex, to a boolean IsChecked in both directions. A Value
 * change recomputes IsChecked, an IsChecked change writes the bit back into Value through
 * BitOperations.SetBit, and a BitIndex change re-reads the bit. A static flag stops the IsChecked
 * callback from writing back while Value is driving it.
 */
using System.Windows;
using Valrolor.Common;

namespace Valrolor.Windows.Services
{
	public class LongToBitBindingService : DependencyObject
	{
		/// <summary>
		/// Shared by every element rather than kept per element; it is true only while
		/// handleValueChanged is pushing the bit into IsChecked.
		/// </summary>
		private static bool _isValueChangeing = false;
		public static long GetValue(DependencyObject obj) { return (long)obj.GetValue(ValueProperty); }
		public static void SetValue(DependencyObject obj, long value) { obj.SetValue(ValueProperty, value); }
		public static bool GetIsChecked(DependencyObject obj) { return (bool)obj.GetValue(IsCheckedProperty); }
		public static void SetIsChecked(DependencyObject obj, bool value) { obj.SetValue(IsCheckedProperty, value); }
		public static int GetBitIndex(DependencyObject obj) { return (int)obj.GetValue(BitIndexProperty); }
		public static void SetBitIndex(DependencyObject obj, int value) { obj.SetValue(BitIndexProperty, value); }

		public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(long), typeof(LongToBitBindingService), new PropertyMetadata(0L, handleValueChanged));
		public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(LongToBitBindingService), new PropertyMetadata(default(bool), handleIsCheckedChanged));
		/// <summary>
		/// No default is given, so BitIndex starts at 0.
		/// </summary>
		public static readonly DependencyProperty BitIndexProperty = DependencyProperty.RegisterAttached("BitIndex", typeof(int), typeof(LongToBitBindingService), new PropertyMetadata(handleBitIndexChanged));

		private static void handleValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			_isValueChangeing = true;
			SetIsChecked(sender, BitOperations.IsBitSet(GetValue(sender), GetBitIndex(sender)));
			_isValueChangeing = false;
		}
		private static void handleIsCheckedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			if (_isValueChangeing)
			{
				return;
			}
			var value = GetValue(sender);
			BitOperations.SetBit(ref value, GetBitIndex(sender), GetIsChecked(sender));
			// Reads the current Value, changes only the bit at BitIndex and stores the result,
			// which fires handleValueChanged and re-syncs IsChecked under the flag.
			SetValue(sender, value);
		}
		private static void handleBitIndexChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			SetIsChecked(sender, BitOperations.IsBitSet(GetValue(sender), GetBitIndex(sender)));
		}
	}
}
