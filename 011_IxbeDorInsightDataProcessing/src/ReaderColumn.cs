/*
 * Base description of a reader column: its identity, display settings, absent-value fill rule and
 * translation, plus the log text for them. Subclasses supply a subtitle through ToLogTitleCore.
 * ToLogString wraps the entries built by ToLogStringCore in a child log builder's prefix and
 * suffix. The Source or Key entry combines the quoted Title, that subtitle and the translation.
 */
using System;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;


namespace IxbeDor.Insight.DataProcessing
{
    public abstract class ReaderColumn
    {

        /// <summary>
        /// New columns default to no absent-value fill, an empty fixed value, visible and
        /// mandatory; a null name becomes empty.
        /// </summary>
        protected ReaderColumn(ObjectId objectId, string name = null)
        {
            ObjectId = objectId;
            Name = name ?? string.Empty;



            AbsentValuesFillType = EAbsentValuesFillType.None;
            FixedValue = string.Empty;
            Visible = true;
            IsMandatory = true;
        }

        /// <summary>
        /// Copies every property, including ObjectId and Name, which have no setters and can only
        /// be assigned in a constructor.
        /// </summary>
        protected ReaderColumn(ReaderColumn other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }


            ObjectId = other.ObjectId;
            Name = other.Name;
            OriginalId = other.OriginalId;
            Title = other.Title;
            AbsentValuesFillType = other.AbsentValuesFillType;
            FixedValue = other.FixedValue;
            Visible = other.Visible;
            IsMandatory = other.IsMandatory;
            Translation = other.Translation;
            Level = other.Level;
            Index = other.Index;
        }


        public ObjectId ObjectId { get; }

        public string Name { get; }

        public string OriginalId { get; set; }

        public string Title { get; set; }


        public TranslationOptions Translation { get; set; }


        public bool Visible { get; set; }

        public int Level { get; set; }

        public int Index { get; set; }


        public EAbsentValuesFillType AbsentValuesFillType { get; set; }

        /// <summary>
        /// Logged only when AbsentValuesFillType is FixedValue.
        /// </summary>
        public string FixedValue { get; set; }


        public bool IsMandatory { get; set; }



        protected abstract string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder);

        internal string ToLogString(LogBuilder<ReaderParametersLogContext> parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }


            // The child builder gives this column's entries their own nesting level under the
            // parent, and the core text sits between its prefix and suffix.
            var builder = parent.CreateChild();
            return builder.ChildPrefix() + ToLogStringCore(builder) + builder.ChildSuffix();
        }

        private string ToLogTitle(LogBuilder<ReaderParametersLogContext> builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }


            var buffer = new StringBuilder();

            // Each part of the title is appended only when it is non-empty or set, so a column
            // with no Title, subtitle or translation logs an empty title.
            if (!string.IsNullOrEmpty(Title))
            {
                buffer.AppendQuoted(Title);
            }

            var subTitle = ToLogTitleCore(builder);
            if (!string.IsNullOrEmpty(subTitle))
            {
                buffer.AppendSeparator(", ").Append(subTitle);
            }

            if (Translation != null)
            {
                buffer.AppendSeparator(", ");
                // A translation-table translation is written in full. Any other source is logged only
                // as its source name in braces.
                if (Translation.Source == TranslationSource.TranslationTable)
                {
                    buffer.Append(Translation);
                }
                else
                {
                    buffer.Append('{').Append(Translation.Source.ToString()).Append('}');
                }
            }

            return buffer.ToString();
        }

        protected virtual LogBuilder ToLogStringCore(LogBuilder<ReaderParametersLogContext> builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }


            // ColumnDrillDown columns label their title entry Key and others Source. Index/Level
            // is logged only when the context does not use metric readers, and IsMandatory only
            // when the context's ShouldLogIsMandatory allows it.
            return builder
                .Value(this is ColumnDrillDown ? "Key" : "Source", ToLogTitle(builder))
                .ValueFalse("Visible", Visible)
                .Value(string.Format("{0} / {1}", "Index", "Level"), !builder.Context.Parameters.UseMetricReaders, string.Format("{0} / {1}", Index, Level))
                .Value("AbsentValuesFillType", AbsentValuesFillType)
                .Value("FixedValue", AbsentValuesFillType == EAbsentValuesFillType.FixedValue, FixedValue)
                .Value("IsMandatory", builder.Context.ShouldLogIsMandatory(), IsMandatory);
        }

    }
}
