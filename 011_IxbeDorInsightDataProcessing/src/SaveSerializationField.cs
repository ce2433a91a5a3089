/*
 * Helper steps for serialization callbacks that park a field's value in a separate saved slot.
 * Before serializing, a value is moved into the slot and the field is set to null. After
 * serializing, it is moved back if the field is still null. After deserializing, the slot is
 * cleared and a null field is filled from a factory or a default.
 */
using System;

namespace IxbeDor.Insight.DataProcessing
{
	internal static class SaveSerializationField
	{
		public static void OnSerializing<T>(Boolean check, ref T value, ref T saved) where T : class
		{
			if (check)
				OnSerializing(ref value, ref saved);
		}

		/// <summary>
		/// A null value does nothing, so a slot filled earlier keeps its content.
		/// </summary>
		public static void OnSerializing<T>(ref T value, ref T saved) where T : class
		{
			if (value != null)
			{
				saved = value;
				value = null;
			}
		}

		/// <summary>
		/// Copies without nulling the field, so the value is still written while the slot also
		/// holds it.
		/// </summary>
		public static void OnSerializing<T>(T value, ref T saved) where T : class
		{
			if (value != null)
				saved = value;
		}

		/// <summary>
		/// Restores only while the field is still null; if the field was set meanwhile, saved is
		/// left untouched.
		/// </summary>
		public static void OnSerialized<T>(ref T value, ref T saved) where T : class
		{
			if (value == null)
			{
				value = saved;
				saved = null;
			}
		}

		public static void OnSerialized<T>(ref T saved) where T : class
		{
			saved = null;
		}

		/// <summary>
		/// create is checked before saved is cleared, so a null factory leaves both fields as they
		/// were.
		/// </summary>
		public static void OnDeserialized<T>(ref T value, ref T saved, Func<T> create) where T : class
		{
			if (create == null)
				throw new ArgumentNullException("create");

			saved = null;

			if (value == null)
				value = create();
		}

		public static void OnDeserialized<T>(ref T value, ref T saved, T defaultValue) where T : class
		{
			saved = null;

			if (value == null)
				value = defaultValue;
		}

		/// <summary>
		/// saved is cleared before create is called, and create receives null when nothing was
		/// saved.
		/// </summary>
		public static TValue OnDeserialized<T, TValue>(ref T saved, Func<T, TValue> create) where T : class
		{
			if (create == null)
				throw new ArgumentNullException("create");

			var savedValue = saved;
			saved = null;

			return create(savedValue);
		}
	}
}
