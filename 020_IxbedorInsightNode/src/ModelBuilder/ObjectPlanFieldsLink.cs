namespace Ixbedor.Insight.Node.ModelBuilder
{
	/// <summary>
	/// Представляет ссылку на поля сгенерированного (<see cref="ObjectPlanDescriptor"/>) объекта, без привязки к typeDescriptor
	/// </summary>
	public sealed class ObjectPlanFieldsLink
	{
		/// <summary>
		/// Neither name is checked for null. collectionField is exposed as ResultField.
		/// </summary>
		public ObjectPlanFieldsLink(string sourceField, string collectionField)
		{
			SourceField = sourceField;
			ResultField = collectionField;
		}

		/// <summary>
		/// Поле источника связи, например родительский ObjectId
		/// </summary>
		public string SourceField { get; private set; }

		/// <summary>
		/// Поле результата, например множество дочерних ObjectId
		/// </summary>
		public string ResultField { get; private set; }
	}
}
