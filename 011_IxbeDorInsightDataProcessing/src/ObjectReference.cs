using System;
using System.Diagnostics;
using System.Runtime.Serialization;

using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing;

/// <summary>
/// Represents and object's reference in a query's text parameter.
/// </summary>
[Serializable]
[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
public readonly struct ObjectReference : IEquatable<ObjectReference>
{
#region Fields

    /// <summary>
    /// Storage for the <see cref="ObjectId"/> property.
    /// </summary>
    [DataMember(Name = "ObjectId", EmitDefaultValue = false)]
    private readonly ObjectId objectId;

    /// <summary>
    /// Storage for the <see cref="Name"/> property.
    /// </summary>
    [DataMember(Name = "Name", EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string? name;

#endregion

#region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectReference"/>
    /// structure that points to an object in the project with its name.
    /// </summary>
    /// <param name="id">The object's identification number.</param>
    /// <param name="name">The object's name or an empty string.</param>
    public ObjectReference(ObjectId id, string? name = null)
    {
        // No check is made on id. A default struct, made without this constructor, has the default
        // ObjectId and a null name.
        objectId = id;
        // A null name stays null but reads as empty through Name. Equals, GetHashCode and ToString
        // all use Name, so a reference made with null equals and hashes like one made with an
        // empty string, and both print only the id.
        this.name = name;
    }

#endregion

#region Properties

    /// <summary>
    /// Gets the object's identification number.
    /// </summary>
    public ObjectId ObjectId => objectId;

    /// <summary>
    /// Gets the object's name.
    /// </summary>
    public string Name => name ?? string.Empty;

    /// <summary>
    /// Gets a value indicating whether the instance has a name.
    /// </summary>
    public bool HasName => !string.IsNullOrEmpty(Name);

#endregion

#region Methods

    /// <inheritdoc/>
    public override bool Equals(object? obj) => obj is ObjectReference && Equals((ObjectReference)obj);

    /// <inheritdoc/>
    public override int GetHashCode() => ObjectId.GetHashCode() ^ Name.GetHashCode();

    /// <inheritdoc/>
    public override string ToString()
    {
        // Always show the id since it is the disambiguator value.

        return HasName ? $@"""{Name}"" -> {ObjectId}" : ObjectId.ToString();
    }

#endregion

#region Interface IEquatable<ObjectReference>

    /// <inheritdoc/>
    public bool Equals(ObjectReference other) =>
        other.ObjectId == ObjectId &&
        other.Name == Name;

#endregion

#region Operators

    /// <summary>
    /// Compares two <see cref="ObjectReference"/> objects. The result specifies whether the values are equal.
    /// </summary>
    /// <param name="left">The first <see cref="ObjectReference"/> to compare.</param>
    /// <param name="right">The second <see cref="ObjectReference"/> to compare.</param>
    /// <returns><see langword="true"/> if the two references are equal; otherwise, <see langword="false"/>.</returns>
    /// <remarks>Two <see cref="ObjectReference"/> references are equal if their <see cref="ObjectReference.ObjectId"/> and <see cref="ObjectReference.Name"/> properties are equal.</remarks>
    public static bool operator ==(ObjectReference left, ObjectReference right) => left.Equals(right);

    /// <summary>
    /// Compares two <see cref="ObjectReference"/> objects. The result specifies whether the values are not equal.
    /// </summary>
    /// <param name="left">The first <see cref="ObjectReference"/> to compare.</param>
    /// <param name="right">The second <see cref="ObjectReference"/> to compare.</param>
    /// <returns><see langword="true"/> if the two references are not equal; otherwise, <see langword="false"/>.</returns>
    /// <remarks>Two <see cref="ObjectReference"/> references are equal if their <see cref="ObjectReference.ObjectId"/> and <see cref="ObjectReference.Name"/> properties are equal.</remarks>
    public static bool operator !=(ObjectReference left, ObjectReference right) => !(left == right);

#endregion
}
