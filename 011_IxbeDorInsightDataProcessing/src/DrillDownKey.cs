/*
 * Identifies one drill-down axis as a tagged value: a dimension id, a single-unit time interval,
 * or a process id (with a filter definition id for one process kind). Every public constructor
 * chains to the private kind constructor, which zeroes all fields and sets the kind, and then
 * stores and checks only the payload that kind uses. The typed getters throw
 * InvalidOperationException on a kind mismatch, while the OrNull methods return null instead.
 * Equality first requires the same kind and then compares only that kind's fields. With
 * EmitDefaultValue off, unset fields are left out of the data contract.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using static IxbeDor.Insight.Common.Constants;

namespace IxbeDor.Insight.DataProcessing {
  [Serializable]
  [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
  [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Deliberately to simplify serialization")]
  [SuppressMessage("ReSharper", "PatternAlwaysOfType", Justification = "Fine.")]
  public readonly struct DrillDownKey : IEquatable<DrillDownKey> {

    /// <summary>
    /// Null marks the empty key that a default struct has; only the private kind constructor
    /// assigns it, so every constructed key has a non-null kind.
    /// </summary>
    [DataMember(Name = nameof(DrillDownKey.Kind), EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly DrillDownKind? kind;

    /// <summary>
    /// Set only for Dimension keys; it stays null for every other kind.
    /// </summary>
    [DataMember(Name = nameof(DrillDownKey.DimensionId), EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string dimensionId;

    /// <summary>
    /// Meaningful only for DateTime keys; for other kinds it keeps the enum default and Equals
    /// ignores it.
    /// </summary>
    [DataMember(Name = nameof(DrillDownKey.Frequency), EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ETimeInterval frequency;

    /// <summary>
    /// Set for all four process kinds and checked to be of ObjectType.Process.
    /// </summary>
    [DataMember(Name = nameof(DrillDownKey.ProcessId), EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ObjectId processId;

    /// <summary>
    /// Set only for ProcessFilterDefinition keys, which also need processId.
    /// </summary>
    [DataMember(Name = nameof(DrillDownKey.ProcessFilterDefinitionId), EmitDefaultValue = false)]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ObjectId processFilterDefinitionId;

    /// <summary>
    /// An empty string is rejected like null, and both throw ArgumentNullException.
    /// </summary>
    public DrillDownKey(string dimensionId) : this(DrillDownKind.Dimension) {
      if (string.IsNullOrEmpty(dimensionId)) throw new ArgumentNullException(nameof(dimensionId));

      this.dimensionId = dimensionId;
    }

    /// <summary>
    /// The Frequency is mapped with ToTimeInterval and stored directly, without the supported-value
    /// switch that the ETimeInterval constructor runs.
    /// </summary>
    public DrillDownKey(Frequency frequency) : this(DrillDownKind.DateTime) {
      this.frequency = frequency.ToTimeInterval();
    }

    /// <summary>
    /// A read-only copy of the TimeDrillDownIntervals constant, built once when the type is
    /// initialised.
    /// </summary>
    public static ReadOnlyCollection<ETimeInterval> TimeIntervals { get; } = TimeDrillDownIntervals.ToArray().AsReadOnly();

    /// <summary>
    /// The predefined time keys are built once through the Frequency constructor, so Months equals
    /// DateTime(Frequency.Months) under Equals.
    /// </summary>
    public static DrillDownKey Years { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Years);

    public static DrillDownKey Quarters { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Quarters);

    public static DrillDownKey Months { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Months);

    public static DrillDownKey Weeks { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Weeks);

    public static DrillDownKey Days { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Days);

    public static DrillDownKey Hours { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Hours);

    public static DrillDownKey Minutes { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Minutes);

    public static DrillDownKey Seconds { get; } = new DrillDownKey(global::IxbeDor.Insight.DataProcessing.Frequency.Seconds);

    [SuppressMessage("ReSharper", "EntityNameCapturedOnly.Local",
                     Justification = "Needed in ArgumentOutOfRangeException construction on unexpected values")]
    public DrillDownKey(ETimeInterval frequency) : this(DrillDownKind.DateTime) {
      // Only the eight one-unit intervals from Year1 to Second1 are accepted; any other
      // ETimeInterval value throws ArgumentOutOfRangeException before a field is set.
      switch (frequency) {
        case ETimeInterval.Year1:
        case ETimeInterval.Quarter1:
        case ETimeInterval.Month1:
        case ETimeInterval.Week1:
        case ETimeInterval.Day1:
        case ETimeInterval.Hour1:
        case ETimeInterval.Minute1:
        case ETimeInterval.Second1:
          break;

        default:
          throw new ArgumentOutOfRangeException(nameof(frequency), frequency, "Unsupported time interval.");
      }

      this.frequency = frequency;
    }

    /// <summary>
    /// Shared by the four process factories; processFilterDefinitionId defaults and is read only
    /// for ProcessFilterDefinition, so for example SwimlaneGroup(p) ignores it entirely.
    /// </summary>
    private DrillDownKey(DrillDownKind kind, ObjectId processId, ObjectId processFilterDefinitionId = default) : this(kind) {
      switch (kind) {
        case DrillDownKind.SwimlaneGroup:
        case DrillDownKind.ProcessStep:
        case DrillDownKind.ProcessTransition:
          ValidateObjectType(processId, ObjectType.Process, nameof(processId));

          this.processId = processId;
          break;

        case DrillDownKind.ProcessFilterDefinition:
          ValidateObjectType(processId, ObjectType.Process, nameof(processId));
          ValidateObjectType(processFilterDefinitionId, ObjectType.ProcessFilterDefinition, nameof(processFilterDefinitionId));

          this.processId = processId;
          this.processFilterDefinitionId = processFilterDefinitionId;
          break;

        // Dimension and DateTime keys have their own constructors, so here they fail just as an
        // undefined kind does.
        case DrillDownKind.Dimension:
        default:
          throw new ArgumentOutOfRangeException(nameof(kind), kind, string.Empty);
      }
    }

    /// <summary>
    /// this() zero-initialises every field, which the struct needs before kind is assigned and the
    /// callers add their payload.
    /// </summary>
    private DrillDownKey(DrillDownKind kind) : this() {
      this.kind = kind;
    }

    /// <summary>
    /// default(DrillDownKey) has a null kind, so Empty.IsEmpty is true and Empty.Kind reports
    /// Dimension.
    /// </summary>
    private static readonly DrillDownKey EmptyInstance = default;

    public static DrillDownKey Empty => EmptyInstance;

    public bool IsEmpty => kind is null;

    /// <summary><see cref="DrillDownKind"/> for this instance.
    /// It is an undefined instance with Kind <see cref="DrillDownKind.Dimension"/> if <see cref="IsEmpty"/> is <see langword="true"/>.</summary>
    public DrillDownKind Kind => kind ?? DrillDownKind.Dimension;

    /// <summary>
    /// This compares the nullable field, so an empty key gives false here even though Kind returns
    /// Dimension.
    /// </summary>
    [DebuggerHidden]
    public bool IsDimension => kind == DrillDownKind.Dimension;

    [DebuggerHidden]
    public bool IsTimed => kind == DrillDownKind.DateTime;

    [DebuggerHidden]
    public bool IsProcess => kind is DrillDownKind.SwimlaneGroup or DrillDownKind.ProcessFilterDefinition or DrillDownKind.ProcessStep or DrillDownKind.ProcessTransition;

    [DebuggerHidden]
    public string DimensionId {
      [DebuggerStepThrough]
      get {
        // An empty key fails this check too, because its null kind never equals Dimension.
        ValidateKind(DrillDownKind.Dimension);

        // The fallback covers a null field, for example in a key deserialized without a
        // DimensionId member, since the constructor check is skipped then.
        return dimensionId ?? string.Empty;
      }
    }

    [DebuggerHidden]
    public ETimeInterval Frequency {
      [DebuggerStepThrough]
      get {
        ValidateKind(DrillDownKind.DateTime);

        return this.frequency;
      }
    }

    [DebuggerHidden]
    public ObjectId ProcessId {
      [DebuggerStepThrough]
      get {
        // The params overload passes when the current kind matches any one of the four process
        // kinds.
        ValidateKind(DrillDownKind.SwimlaneGroup,
                     DrillDownKind.ProcessFilterDefinition,
                     DrillDownKind.ProcessStep,
                     DrillDownKind.ProcessTransition);

        return processId;
      }
    }

    [DebuggerHidden]
    public ObjectId ProcessFilterDefinitionId {
      [DebuggerStepThrough]
      get {
        // Only ProcessFilterDefinition keys carry this id; other process kinds throw even though
        // processId is readable.
        ValidateKind(DrillDownKind.ProcessFilterDefinition);

        return processFilterDefinitionId;
      }
    }

    public static DrillDownKey Dimension(string dimensionId) => new(dimensionId);

    public static DrillDownKey DateTime(Frequency frequency) => new(frequency);

    public static DrillDownKey DateTime(ETimeInterval frequency) => new(frequency);

    /// <summary>
    /// The process factories validate ObjectType in the private constructor, so passing a
    /// non-process id throws ArgumentException naming processId.
    /// </summary>
    public static DrillDownKey SwimlaneGroup(ObjectId processId) => new(DrillDownKind.SwimlaneGroup, processId);

    public static DrillDownKey ProcessFilterDefinition(ObjectId processId, ObjectId processFilterDefinitionId) => new(DrillDownKind.ProcessFilterDefinition, processId, processFilterDefinitionId);

    public static DrillDownKey ProcessStep(ObjectId processId) => new(DrillDownKind.ProcessStep, processId);

    public static DrillDownKey ProcessTransition(ObjectId processId) => new(DrillDownKind.ProcessTransition, processId);

    /// <summary>
    /// The exception message shows both the actual id and the ObjectType that was expected.
    /// </summary>
    private static void ValidateObjectType(ObjectId objectId, ObjectType required, string argumentName) {
      if (objectId.ObjectType != required) {
        throw new ArgumentException($"Invalid ObjectType on \"{objectId}\". Expected \"{required}\".", argumentName);
      }
    }

    /// <summary>
    /// Fails for any other kind and for an empty key; in the message an empty key's current kind is
    /// blank.
    /// </summary>
    private void ValidateKind(DrillDownKind requested) {
      if (kind != requested) {
        throw new InvalidOperationException($"Invalid kind of the DrillDownKey: requested \"{requested}\", but current is \"{kind}\".");
      }
    }

    private void ValidateKind(params DrillDownKind[] required) {
      var current = kind;
      // A null array skips the check; otherwise the call throws only when no listed kind equals
      // the current one.
      if (required is not null && required.All(item => item != current)) {
        throw new InvalidOperationException($"Invalid kind of the {nameof(DrillDownKey)}: " +
                                            $"requested one of the following: {string.Join(", ", required.Select(item => $"\"{item}\""))}, " +
                                            $"but current is \"{current}\".");
      }
    }

    /// <summary>If <see cref="Kind"/> equals <see cref="DrillDownKind.Dimension"/>, then contains a dimensionId, <see cref="DbSchema.DimensionValues.DimensionBaseTable.DimensionId"/>; otherwise, a <see langword="null"/>.</summary>
    public string DimensionIdOrNull() => Kind != DrillDownKind.Dimension ? null : dimensionId;

    /// <summary>If <see cref="Kind"/> equals <see cref="DrillDownKind.DateTime"/>, contains a <see cref="ETimeInterval"/> for date/time drill down; otherwise, a <see langword="null"/>.</summary>
    public ETimeInterval? FrequencyOrNull() => Kind != DrillDownKind.DateTime ? null : frequency;

    /// <summary>If <see cref="Kind"/> is <see cref="DrillDownKind.SwimlaneGroup"/>, <see cref="DrillDownKind.ProcessFilterDefinition"/>, <see cref="DrillDownKind.ProcessStep"/>, or <see cref="DrillDownKind.ProcessTransition"/>, then contains a <see cref="ObjectId.ObjectType"/> of <see cref="ObjectType.Process"/>; otherwise, a <see langword="null"/>.</summary>
    public ObjectId? ProcessIdOrNull() => kind is DrillDownKind.SwimlaneGroup or DrillDownKind.ProcessFilterDefinition or DrillDownKind.ProcessStep or DrillDownKind.ProcessTransition
                                            ? processId
                                            : (ObjectId?)null;

    /// <summary>If <see cref="Kind"/> equals <see cref="DrillDownKind.ProcessFilterDefinition"/>, then contains a <see cref="ProcessFilter.ProcessFilterDefinitionId"/>; otherwise, a <see langword="null"/>.</summary>
    public ObjectId? ProcessFilterDefinitionIdOrNull() => kind is DrillDownKind.ProcessFilterDefinition
                                                            ? processFilterDefinitionId
                                                            : (ObjectId?)null;

    /// <summary>
    /// Returns the exception rather than throwing it, so a caller can write throw
    /// UnsupportedKind(key) in a switch default.
    /// </summary>
    public static Exception UnsupportedKind(DrillDownKey key) =>
      new InvalidOperationException($"Unsupported kind of drilldown: {key.Kind} (\"{key}\").");

    /// <inheritdoc/>
    public override bool Equals(object obj) => (obj is DrillDownKey other) && Equals(other);

    /// <inheritdoc/>
    public bool Equals(DrillDownKey other) {
      // A different kind settles the result first, so a Dimension key and a DateTime key never
      // compare equal whatever their fields hold.
      if (other.kind != this.kind) return false;

      switch (kind) {
        case DrillDownKind.Dimension:
          // String equality here is ordinal and case-sensitive, so "Region" and "region" are
          // different keys.
          return dimensionId == other.dimensionId;

        case DrillDownKind.DateTime:
          return frequency == other.frequency;

        case DrillDownKind.SwimlaneGroup:
        case DrillDownKind.ProcessStep:
        case DrillDownKind.ProcessTransition:
          return processId == other.processId;

        case DrillDownKind.ProcessFilterDefinition:
          // Two filter-definition keys must match on both ids; the same filter definition under
          // another process id is unequal.
          return processFilterDefinitionId == other.processFilterDefinitionId &&
                 processId == other.processId;

        // Reached only when both kinds are null, so any two empty keys are equal.
        default:
          return true;
      }
    }

    /// <summary>
    /// Operators delegate to the typed Equals, which avoids boxing the struct.
    /// </summary>
    public static bool operator ==(DrillDownKey left, DrillDownKey right) => left.Equals(right);

    public static bool operator !=(DrillDownKey left, DrillDownKey right) => !(left == right);
  }
}
