/*
 * Attributes read by DBVersionUpdater: ExtendedScript adds script types to a container class,
 * XmlUpdate marks an XML step and its document categories, and SkipIfNoData lets an XML step be
 * skipped when it has no documents.
 */
using System;

namespace IxbeDor.Insight.DatabaseUpdater.Core
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class ExtendedScript : Attribute
	{
		private readonly Type _type;

		public ExtendedScript(Type type)
		{
			_type = type;
		}

		public Type Type => _type;
	}
	
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class XmlUpdate : Attribute
	{
		private readonly string[] _documentCategories;

		public XmlUpdate(params string[] documentCategories)
		{
			_documentCategories = documentCategories;
		}

		public string[] DocumentCategories => _documentCategories;
	}
	
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class SkipIfNoData : Attribute
	{
	}
}
