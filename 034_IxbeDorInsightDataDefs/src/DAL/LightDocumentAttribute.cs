namespace IxbeDor.Insight.DataDefs.DAL
{
    using System;

    /// <summary>
    /// Класс атрибут документа
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class LightDocumentAttribute : Attribute
    {
        #region Поля

        private readonly Type _ducumentType;

        #endregion

        #region Конструкторы и деструкторы

        /// <summary>
        /// Initializes a new instance of the <see cref="LightDocumentAttribute"/> class.
        /// </summary>
        /// /// <param name="ducumentType">Тип документа</param>
        public LightDocumentAttribute(Type ducumentType)
        {
            // The type is stored as given, so a null type is accepted.
            _ducumentType = ducumentType;
        }

        #endregion

        #region Открытые свойства

        /// <summary>
        /// Тип документа
        /// </summary>
        public Type DucumentType{ get { return _ducumentType; } }

        #endregion
    }
}
