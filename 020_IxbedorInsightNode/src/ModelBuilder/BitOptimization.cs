using System;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// Данные об одном флаге-значении в BitFlags структуре
	/// </summary>
	internal sealed class BitOptimization
	{
		/// <summary>
		/// Ties a shared flags field to one value's bit position inside it. Several instances may
		/// point at the same field.
		/// </summary>
		public BitOptimization(ObjectPlanFieldDescriptor flagField, int index)
		{
			if (flagField == null)
			{
				throw new ArgumentNullException(nameof(flagField));
			}
			// Only the field is required. The index is stored without a range check, so the code
			// that hands it out must keep it in range.
			FlagField = flagField;
			FlagIndex = index;
		}

		// поле, где укладываются флаги оптимизации (для каждого BitFlags своё поле)
		public ObjectPlanFieldDescriptor FlagField { get; private set; }

		// индекс в BitFlags
		public int FlagIndex { get; private set; }
	}
}
