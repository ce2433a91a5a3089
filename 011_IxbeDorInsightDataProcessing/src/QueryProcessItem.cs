using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;


namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	public abstract class QueryProcessItem
	{
		[DataMember(Name = nameof(ObjectId))]
		private readonly ObjectId objectId;

		[DataMember(Name = nameof(ProcessId))]
		private readonly ObjectId processId;

		protected QueryProcessItem(ObjectId objectId, ObjectId processId)
		{
			this.objectId = objectId;
			this.processId = processId;
		}

		public ObjectId ObjectId => this.objectId;

		public ObjectId ProcessId => this.processId;

		public static IEqualityComparer<QueryProcessItem> ByObjectIdEqualityComparer
		{
			get;
		} = Comparers.Create((QueryProcessItem item) => item.ObjectId);

		public string ToLogString<TContext>(LogBuilder<TContext> parent)
#if !SERVER
			where TContext : DataProcessingLogContext
#endif
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			return this.ToLogString(parent as LogBuilder<ProcessReaderParametersLogContext> ?? parent.CreateChild(ProcessReaderParametersLogContext.Create(this.ProcessId, parent.Context?.Project)));
		}

		public string ToLogString(LogBuilder<ProcessReaderParametersLogContext> parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			var builder = parent.CreateChild();
			builder.Value(nameof(this.ObjectId), this.ObjectId);
			builder.Value(nameof(this.ProcessId), this.ProcessId);
			var log = this.LogCore(builder);
			return builder.ChildPrefix() + log + builder.ChildSuffix();
		}

		protected virtual LogBuilder LogCore(LogBuilder<ProcessReaderParametersLogContext> builder) => builder;
	}
}
