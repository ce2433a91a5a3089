/*
 * Checks plans and returns human-readable error messages instead of throwing on invalid content.
 * The public overloads walk a global plan through its servers, or a server plan through its object
 * plans, down to each object plan. A context shared for one call records the keys already seen, so
 * a duplicate key is caught across the whole tree. Results are materialized into lists before they
 * are returned.
 */
using IxbeDor.Insight.DataProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixbedor.Insight.Node
{
    public static class PlanValidation
    {
        private sealed class ValidationContext
        {
            public ValidationContext()
            {
                ObjectPlanNames = new HashSet<string>();
            }

            /// <summary>
            /// Hash set of names of object plans previously added to some <see cref="ValidationContext"/>.
            /// </summary>
            public HashSet<string> ObjectPlanNames { get; private set; }
        }

        /// <summary>
        /// A single context serves every server, so two plans with the same key on different
        /// servers are still reported as duplicates.
        /// </summary>
        public static IReadOnlyList<string> Validate(GlobalPlan value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var context = new ValidationContext();
            return value.Servers.SelectMany(
                serverPlan => Validate(context, serverPlan),
                (serverPlan, error) => error).ToList();
        }

        public static IReadOnlyList<string> Validate(ServerPlan value)
        {
            // A fresh context means duplicates are found only within this server plan.
            return Validate(new ValidationContext(), value).ToList();
        }

        public static IReadOnlyList<string> Validate(ObjectPlan value)
        {
            return Validate(new ValidationContext(), value).ToList();
        }

        /// <summary>
        /// SelectMany is lazy, so the context is updated only while the caller enumerates the
        /// result.
        /// </summary>
        private static IEnumerable<string> Validate(ValidationContext context, ServerPlan value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return value.Plans.SelectMany(objectPlan => Validate(context, objectPlan), (objectPlan, error) => error);
        }

        private static IEnumerable<string> Validate(ValidationContext context, ObjectPlan value)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The argument checks run eagerly here, while the iterator method defers all its work
            // until enumeration.
            return ValidateIterator(context, value);
        }

        /// <summary>
        /// Every check runs and may yield its own message, so one plan can produce several errors.
        /// Enumerating the same sequence twice would add keys again and report false duplicates.
        /// </summary>
        private static IEnumerable<string> ValidateIterator(ValidationContext context, ObjectPlan value)
        {
            var objectType = value.ObjectId.ObjectType;
            var dimensions = value.Dimensions;

            switch (objectType)
            {
                case ObjectType.Record:
                case ObjectType.MetricPool:
                case ObjectType.TranslationTable:
                case ObjectType.Process:
                    break;
                default:
                    yield return string.Format("Unsupported type of object: {0}.", value.ObjectId.ObjectType);
                    break;
            }

            // Add returns false when the key is already present; with keys "a", "a", "a" the
            // second and third plans each yield one message.
            if (!context.ObjectPlanNames.Add(value.Key))
            {
                yield return string.Format("Multiple object plans with the same name \"{0}\".", value.Key);
            }

            if ((objectType == ObjectType.Record) && (!dimensions.Any()))
            {
                yield return string.Format(
                    "ObjectPlan \"{0}\" for Record [{1}::{2}] should have at least one dimension.",
                    value.Key,
                    value.SourceId.ProjectName,
                    value.ObjectId.Name);
            }

            // The message appears only when the dimensions contain neither "Item Id" nor "Name";
            // having either one is enough to pass.
            if ((objectType == ObjectType.TranslationTable) && !dimensions.Contains("Item Id") &&
                !dimensions.Contains("Name"))
            {
                yield return string.Format(
                    "Object plan \"{0}\" for {1} mast have following dimensions ({2}, {3}).",
                    value.Key,
                    value.ObjectId,
                    "Item Id",
                    "Name");
            }
        }
    }
}
