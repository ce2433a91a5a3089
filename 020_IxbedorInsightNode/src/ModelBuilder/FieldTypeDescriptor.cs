using System;
using System.Linq;
using System.Linq.Expressions;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.ModelBuilder
{
	public enum DescriptorKind
	{
		// no kind
		Value = 0x00,

		// BitOptimization kinds
		BitOptimization = 0x01,

		MetadataKey = 0x02,
		ObjectId = 0x03,
		ProcessPathCollection = 0x04,
		ProcessStepCollection = 0x05,
	}

	public enum DescriptorVisibility
	{
		Default = 0x00, //	No visibility level declared.
		Assembly = 0x01, //	The type can be used only within the body of the declaration space in which the field is defined.
		Family = 0x02, //	 The type can be used only within the body of its declaring type or within the body of classes derived from it.
		FamilyAndAssembly = 0x03, //	 The type can be used only within the body of its declaring type or within the body of classes derived from it in the same assembly.
		FamilyOrAssembly = 0x04, //	The type can be used only in program text within the body of the class in which  it is  declared or any class derived from that class. Furthermore it can be used only in program text that occurs within the body of the class in which it is declared, or any class derived from that class, or any assembly.
		Other = 0x05, // Something else.
		Private = 0x06, //	The type can be used only within the body of the declaring type.
		Public = 0x07, //	The type can be used by any other class in this or any other assembly.

		Mask = 0x0f,
	}

	public enum ValueType
	{
		FromTypeCode = 0x00,
		FromSystemType = 0x01,
		ByteArrayType = 0x02,
		ReadOnlyCollectionIntType = 0x03,
		ProcessStepCollectionType = 0x04,
	};

	public sealed class FieldTypeDescriptor
	{
		public ValueType ValueType { get; private set; }

		public TypeCode TypeCode { get; private set; }

		public Type SystemType { get; private set; }

		public ObjectPlanDescriptor UserType { get; private set; }

		public bool IsNullable { get; private set; }

		public static FieldTypeDescriptor CreateFromSystemType(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}
			return new FieldTypeDescriptor()
			{
				ValueType = ValueType.FromSystemType,
				TypeCode = TypeCode.Object,
				SystemType = type,
			};
		}

		public static FieldTypeDescriptor CreateFromTypeCode(TypeCode typeCode)
		{
			return new FieldTypeDescriptor()
			{
				ValueType = ValueType.FromTypeCode,
				TypeCode = typeCode,
				SystemType = GetTypeByTypeCode(typeCode),
			};
		}

		public static FieldTypeDescriptor CreateFromTypeKind(ETypeKind typeKind)
		{
			switch (typeKind)
			{
				case ETypeKind.Binary:
					return CreateByteArrayType();
				case ETypeKind.Bool:
					return CreateFromTypeCode(TypeCode.Boolean);
				case ETypeKind.DateTime:
					return CreateFromTypeCode(TypeCode.DateTime);
				case ETypeKind.Float:
					return CreateFromTypeCode(TypeCode.Double);
				case ETypeKind.Guid:
					return CreateFromSystemType(typeof(Guid));
				case ETypeKind.Int:
					return CreateFromTypeCode(TypeCode.Int32);
				case ETypeKind.String:
				case ETypeKind.Text:
					return CreateFromTypeCode(TypeCode.String);
				default:
					// Kinds without a mapping here throw, so each new ETypeKind needs a case.
					throw new ArgumentOutOfRangeException("typeKind", typeKind, string.Empty);
			}
		}

		public static FieldTypeDescriptor CreateByteArrayType()
		{
			return new FieldTypeDescriptor()
			{
				ValueType = ValueType.ByteArrayType,
				TypeCode = TypeCode.Object,
				SystemType = typeof(byte[]),
			};
		}

		public static FieldTypeDescriptor CreateReadOnlyCollectionIntType()
		{
			return new FieldTypeDescriptor()
			{
				ValueType = ValueType.ReadOnlyCollectionIntType,
				TypeCode = TypeCode.Object,
				SystemType = typeof(System.Collections.ObjectModel.ReadOnlyCollection<int>),
			};
		}

		public static FieldTypeDescriptor CreateProcessStepCollectionType(ObjectPlanDescriptor processStepType)
		{
			if (processStepType == null)
			{
				throw new ArgumentNullException("processStepType");
			}
			return new FieldTypeDescriptor()
			{
				ValueType = ValueType.ProcessStepCollectionType,
				TypeCode = TypeCode.Object,
				SystemType = typeof(System.Collections.ObjectModel.ReadOnlyCollection<object>),
				UserType = processStepType,
			};
		}

		/// <summary>
		/// Returns a copy; nullability is dropped for reference types even when requested.
		/// </summary>
		public FieldTypeDescriptor WithNullable(bool isNullable)
		{
			return new FieldTypeDescriptor()
			{
				ValueType = this.ValueType,
				TypeCode = TypeCode,
				SystemType = SystemType,
				UserType = UserType,
				IsNullable = isNullable && this.IsValueType
			};
		}

		private static Type GetTypeByTypeCode(TypeCode typeCode)
		{
			switch (typeCode)
			{
				case TypeCode.Boolean:
					return typeof(bool);
				case TypeCode.Byte:
					return typeof(byte);
				case TypeCode.Char:
					return typeof(char);
				case TypeCode.DateTime:
					return typeof(DateTime);
				case TypeCode.Double:
					return typeof(double);
				case TypeCode.Int16:
					return typeof(Int16);
				case TypeCode.Int32:
					return typeof(Int32);
				case TypeCode.Int64:
					return typeof(Int64);
				case TypeCode.Object:
					return typeof(object);
				case TypeCode.SByte:
					return typeof(SByte);
				case TypeCode.Single:
					return typeof(Single);
				case TypeCode.String:
					return typeof(string);
				case TypeCode.UInt16:
					return typeof(UInt16);
				case TypeCode.UInt32:
					return typeof(UInt32);
				case TypeCode.UInt64:
					return typeof(UInt64);
				default:
					// Type codes without a mapping, such as Decimal or Empty, leave SystemType
					// null.
					return null;
			}
		}

		public bool IsValueType
		{
			get
			{
				switch (this.TypeCode)
				{
					case TypeCode.Boolean:
					case TypeCode.Char:
					case TypeCode.SByte:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.UInt16:
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.DateTime:
						return true;
					case TypeCode.Object:
						// Among Object-coded types only Guid counts as a value type, so byte
						// arrays and collections never become nullable.
						return SystemType == typeof(System.Guid);
					case TypeCode.Empty:
					case TypeCode.Decimal:
					case TypeCode.String:
					default:
						return false;
				}
			}
		}
	}
}
