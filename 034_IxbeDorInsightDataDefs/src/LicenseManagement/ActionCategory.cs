/*
 * Defines a fixed set of licensed actions as static instances, each identified by a Guid; licence
 * checks look that Id up in a licence's permissions. Equality and hashing use only the Id. So two
 * instances with the same Id but different names are equal, and they act as the same key in
 * hash-based collections.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.LicenseManagement
{
    /// <summary>
    /// A licensed action (application or feature); a licence allows it when its permissions give
    /// Access to the category's id.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class ActionCategory : IEquatable<ActionCategory>
    {
        /// <summary>
        /// Licence permissions are keyed by these Guids, so changing one means existing licence
        /// files no longer grant that action.
        /// </summary>
        public static readonly ActionCategory Studio = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405161}"), "Studio");
        public static readonly ActionCategory ThemeEditor = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405162}"), "ThemeEditor");
        public static readonly ActionCategory UserCountEnforcement = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405163}"), "UserCountEnforcement");
        public static readonly ActionCategory Cloud = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405164}"), "Cloud");
        public static readonly ActionCategory DataEditor = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405165}"), "DataEditor");
        public static readonly ActionCategory ViewEditor = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405166}"), "ViewEditor");
        public static readonly ActionCategory DataSourceEditor = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405167}"), "DataSourceEditor");
        public static readonly ActionCategory DataSourceRefresh = new ActionCategory(new Guid("{4F1C2D6A-8B1E-4C0F-9A57-1D2E3F405168}"), "DataSourceRefresh");

        public ActionCategory(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// The private setter keeps Id fixed after construction, which the Id-based hash code
        /// depends on while an instance sits in a dictionary or set.
        /// </summary>
        [DataMember]
        public Guid Id { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        public bool Equals(ActionCategory other)
        {
            // A null argument compares unequal, and so does an object of another type passed to
            // Equals(object).
            return other != null && other.Id == Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ActionCategory);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
