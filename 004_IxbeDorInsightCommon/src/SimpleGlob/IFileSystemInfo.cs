/*
 * Internal name and full name of a file-system entry, comparable for equality.
 */
using System;

namespace IxbeDor.Insight.Common.SimpleGlob
{
	internal interface IFileSystemInfo : IEquatable<IFileSystemInfo>
	{
		string Name { get; }
		string FullName { get; }
	}
}
