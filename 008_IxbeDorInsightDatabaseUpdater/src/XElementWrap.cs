using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.DatabaseUpdater.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IxbeDor.Insight.DatabaseUpdater
{
    /// <summary>
    /// Wraps one element of a stored XML document and tracks edits. Wraps made from one loaded
    /// document share an owner whose change flag decides whether Save writes anything. A wrap with
    /// a null element is "empty": every query on it returns empty results and every edit is a
    /// no-op, so calls can be chained without null checks.
    /// </summary>
    public class XElementWrap
    {
        /// <summary>
        /// Shared empty wrap returned by lookups that find nothing. It has no owner, so it must
        /// never be saved or marked changed, and Remove on it does nothing because it is empty.
        /// </summary>
        private static XElementWrap _empty = new XElementWrap(null, null);

        private XElementWrap(XElementWrap owner, XElement element)
        {
            _owner = owner;
            _element = element;
        }

        /// <summary>
        /// Создает пустую обертку элемента 
        /// </summary>
        /// <returns></returns>
        public static XElementWrap CreateEmpty()
        {
            return new XElementWrap(null, null);
        }

        /// <summary>
        /// Сам элемент
        /// </summary>
        public XElement Element { get { return _element; } }

        /// <summary>
        /// Признак, что это пустой контейнер
        /// </summary>
        public bool IsEmpty { get { return _element == null; } }

        /// <summary>
        /// Основная информация для обертки element
        /// </summary>
        private XElement _element;

        /// <summary>
        /// Тут лежит вся служебная информация по элементу se
        /// </summary>
        private XMLContainer _container;

        /// <summary>
        /// признак, что есть изменения
        /// </summary>
        public bool IsChanged { get { return _isChanged; } }

        XElementWrap _owner;
        bool _isChanged;

        /// <summary>
        /// Загрузка элемента по полной обертке
        /// </summary>
        /// <param name="conatiner"></param>
        /// <returns></returns>
        public static XElementWrap Load(XMLContainer conatiner)
        {
            // The stored text may carry a leading byte order mark or trailing NUL characters, and
            // XDocument.Parse fails on them, so they are trimmed first.
            XDocument doc = XDocument.Parse(conatiner.XML.Trim(new char[] { '\uFEFF', '\0' }));
            XElementWrap res = new XElementWrap(null, doc.Root) { _container = conatiner };
            // The root wrap is its own owner. Every wrap created from it points back to this
            // instance, so its change flag gathers edits made anywhere in the document.
            res._owner = res;
            return res;
        }

        /// <summary>
        /// Загрузка элемента по xml документу
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static XElementWrap Load(XDocument doc)
        {
            // This wrap has no container, so Save on it fails when it reads the container's
            // NeedRemove flag.
            XElementWrap res = new XElementWrap(null, doc.Root);
            res._owner = res;
            return res;
        }

        /// <summary>
        /// Загрузка документа по контейнеру репозитория
        /// </summary>
        /// <param name="conatiner"></param>
        /// <returns></returns>
        public static XElementWrap Load(DocumentContainer conatiner)
        {
            return Load(new XMLContainer(conatiner));
        }

        /// <summary>
        /// Создание обертки для элементов
        /// </summary>
        /// <param name="conatiners"></param>
        public static IEnumerable<XElementWrap> Load(IEnumerable<DocumentContainer> conatiners)
        {
            // The result is lazy. Each enumeration parses the documents again and yields new
            // wraps, so changes made on one pass are lost unless they are saved before enumerating
            // again.
            return conatiners.Select(c => Load(c));
        }

        /// <summary>
        /// Создание обертки для элементов
        /// </summary>
        /// <param name="conatiners"></param>
        public static IEnumerable<XElementWrap> Load(IEnumerable<XMLContainer> conatiners)
        {
            return conatiners.Select(c => Load(c));
        }

        /// <summary>
        /// Создает обертку для родителя
        /// </summary>
        /// <returns></returns>
        public XElementWrap GetParent()
        {
            if (IsEmpty)
                return _empty;
            // The parent wrap shares this wrap's owner, so edits made through it set the same
            // owner's flag.
            return new XElementWrap(_owner, Element.Parent);
        }

        /// <summary>
        /// Обновление документа
        /// </summary>
        /// <param name="containers"></param>
        public static List<XMLContainer> Update(List<DocumentContainer> containers, Action<XElementWrap> updateDocument)
        {
            return Update(containers.Select(c => new XMLContainer(c)).ToList(), updateDocument);
        }

        /// <summary>
        /// Обновление документа
        /// </summary>
        /// <param name="containers"></param>
        public static List<XMLContainer> Update(List<XMLContainer> containers, Action<XElementWrap> updateDocument)
        {
            foreach (XMLContainer c in containers)
            {
                // Each document is loaded, edited and saved in turn. Save writes only when the
                // callback marked something changed, or blanks the XML when the container is
                // marked for removal.
                var doc = Load(c);
                updateDocument(doc);
                doc.Save();
            }
            return containers;
        }

        /// <summary>
        /// Создание обертки для элемента
        /// </summary>
        /// <param name="element"></param>
        /// <returns>Обертка для элемента</returns>
        public XElementWrap Create(XElement element)
        {
            return new XElementWrap(_owner, element);
        }

        /// <summary>
        /// Возвращает контекст элемента
        /// </summary>
        public XMLContainer GetContainer()
        {
            var owner = _owner;
            // The loop stops at the first ancestor that has a container. A chain with no container
            // anywhere, or a root that owns itself, returns null.
            while (owner != null && owner._container == null && owner._owner != owner)
                owner = owner._owner;
            return owner == null ? null : owner._container;
        }

        /// <summary>
        /// Сохраняет документ в контексте
        /// </summary>
        public XElementWrap Save()
        {
            // A removal mark takes priority over edits. The stored XML becomes empty even if the
            // document was changed afterwards.
            if (_owner._container.NeedRemove)
            {
                _owner._container.SetXML("");
                _isChanged = false;
                return this;
            }
            // Nothing is written unless some edit reached the owner's flag. Edits made without
            // calling MakeChanged are therefore dropped.
            if (IsEmpty || !_owner._isChanged)
                return this;

            _isChanged = false;
            _owner._isChanged = false;

            // The whole document is written, not just this element, and without formatting, so
            // whitespace that did not come from the original stays out.
            _owner._container.SetXML(Element.Document.ToString(SaveOptions.DisableFormatting));

            return this;
        }

        #region XLINQ Wrappers

        /// <summary>
        /// Возвращает все дочерние элементы с данным названием
        /// </summary>
        /// <param name="name">Название элемента</param>
        /// <returns>Список дочерних элементов</returns>
        public IEnumerable<XElementWrap> Where(XName name)
        {
            if (IsEmpty)
                return new XElementWrap[] { };
            return Element.Elements(name).Select(e => Create(e));
        }

        /// <summary>
        /// Возвращает все дочерние элементы, удовлетворяющие фильтру
        /// </summary>
        /// <param name="predicate">Функция фильтра</param>
        /// <returns>Список дочерних элементов</returns>
        public IEnumerable<XElementWrap> Where(Func<XElementWrap, bool> predicate)
        {
            if (IsEmpty)
                return new XElementWrap[] { };
            // Create runs twice per element, once for the filter and once for the result. The
            // predicate sees a throwaway wrap, so any flags it sets are lost.
            return Element.Elements().Where(p => predicate(Create(p))).Select(e => Create(e));
        }

        /// <summary>
        /// Возвращает все дочерние элементы с данным названием и значением аттрибута
        /// </summary>
        /// <param name="elementName">Название элемента</param>
        /// <param name="attrName">Название аттрибута</param>
        ///  <param name="attrValue">Значение аттрибута (если не задано, то фильтра по значению - не будет)</param>
        /// <returns>Список дочерних элементов</returns>
        public IEnumerable<XElementWrap> Where(XName elementName, XName attrName, string attrValue = null)
        {
            if (IsEmpty)
                return new XElementWrap[] { };
            return Element.Elements().Where(HasAttribute(elementName, attrName, attrValue)).Select(e => Create(e));
        }

        /// <summary>
        /// Возврашает первый дочерний элемент с данным названием
        /// </summary>
        /// <param name="name">Название элемента</param>
        /// <returns>Дочерний элемент либо null</returns>
        public XElementWrap First(XName name)
        {
            if (IsEmpty)
                return _empty;
            // If no child is found, the result is a non-empty-owner wrap with a null element,
            // which behaves as empty.
            return Create(Element.Element(name));
        }

        /// <summary>
        /// Возвращает все дочерние элементы с данным названием
        /// </summary>
        /// <param name="name">Название элемента</param>
        /// <returns>Список дочерних элементов</returns>
        public IEnumerable<XElementWrap> All(XName name)
        {
            if (IsEmpty)
                return new XElementWrap[] { };
            return Element.Descendants(name).Select(e => Create(e));
        }

        /// <summary>
        /// Возвращает все дочерние элементы
        /// </summary>
        /// <returns>Список дочерних элементов</returns>
        public IEnumerable<XElementWrap> All()
        {
            if (IsEmpty)
                return new XElementWrap[] { };
            return Element.Descendants().Select(e => Create(e));
        }

        /// <summary>
        /// Возвращает все дочерние элементы, удовлетворяющие фильтру
        /// </summary>
        /// <param name="predicate">Функция фильтра</param>
        /// <returns>Список дочерних элементов</returns>
        public IEnumerable<XElementWrap> All(Func<XElement, bool> predicate)
        {
            if (IsEmpty)
                return new XElementWrap[] { };
            return Element.Descendants().Where(predicate).Select(e => Create(e));
        }

        /// <summary>
        /// Возврашает первый дочерний элемент, удовлетворяющий фильтру
        /// </summary>
        /// <param name="predicate">Функция фильтра</param>
        /// <returns>Колекция найденных элементов</returns>
        public XElementWrap First(Func<XElement, bool> predicate)
        {
            if (IsEmpty)
                return _empty;
            // Unlike All(predicate), this searches direct children only, not all descendants.
            return Create(Element.Elements().FirstOrDefault(predicate));
        }

        /// <summary>
        /// Возвращает первый дочерний элемент с данным названием и значением аттрибута
        /// </summary>
        /// <param name="elementName">Название элемента</param>
        /// <param name="attrName">Название аттрибута</param>
        ///  <param name="attrValue">Значение аттрибута (если не задано, то фильтра по значению - не будет)</param>
        /// <returns> Колекция найденных элементов</returns>
        public XElementWrap First(XName elementName, XName attrName, string attrValue = null)
        {
            if (IsEmpty)
                return _empty;
            // The attribute value is compared ordinally. A null attrValue matches any element that
            // has the attribute at all.
            return First(HasAttribute(elementName, attrName, attrValue));
        }

        private static Func<XElement, bool> HasAttribute(XName elementName, XName attrName, string attrValue)
        {
            return e => e.Name == elementName && e.Attribute(attrName) != null && (attrValue == null || string.Equals(e.Attribute(attrName).Value, attrValue, StringComparison.InvariantCulture));
        }

        /// <summary>
        /// Сигнализирует о том, что элемент был изменен
        /// ВАЖНО: эта функция должна вызываться на любыз другое изменение внутри элемента - например изменение атрибута или названия элемента
        /// </summary>
        public void MakeChanged()
        {
            if (IsEmpty)
                return;
            _isChanged = true;
            // Both this wrap and its owner are flagged. Save on any wrap of the document checks
            // the owner's flag, so one edit anywhere is enough for the whole document to be
            // written.
            _owner._isChanged = true;
        }

        /// <summary>
        /// Удаляет элемент
        /// </summary>
        public void Remove()
        {
            if (IsEmpty)
                return;
            Element.Remove();
            // The flag must be set before the element is cleared, because MakeChanged does nothing
            // on an empty wrap.
            MakeChanged();
            // After removal this wrap becomes empty, so later calls on it do nothing.
            _element = null;
        }

        /// <summary>
        /// Удаляет первый дочерний элемент с данным названи
        /// </summary>
        /// <param name="childName">Название дочернего элемента</param>
        /// <returns> возвращает текущий элемент</returns>
        public XElementWrap RemoveChild(XName childName)
        {
            if (IsEmpty)
                return this;
            First(childName).Remove();
            return this;
        }

        /// <summary>
        /// Удаляет атрибут
        /// </summary>
        /// <param name="attrName"></param>
        /// <returns></returns>
        public XElementWrap RemoveAttr(XName attrName)
        {
            if (IsEmpty)
                return this;
            XAttribute attr = Element.Attribute(attrName);
            if (attr != null)
            {
                attr.Remove();
                MakeChanged();
            }
            return this;
        }

        /// <summary>
        /// Обновляет значение, если значение отличается
        /// </summary>
        /// <param name="newValue"></param>
        public XElementWrap Update(string newValue)
        {
            if (IsEmpty)
                return _empty;
            // The value is assigned only when it differs, so rewriting an unchanged value does not
            // force a save.
            if (Element.Value != newValue)
            {
                Element.Value = newValue;
                MakeChanged();
            }
            return this;
        }

        /// <summary>
        /// Добавляет дочерний элемент
        /// </summary>
        /// <param name="element">Название дочернего элемента </param>
        public XElementWrap AddChild(string element)
        {
            return AddChild(new XElement(element));
        }

        /// <summary>
        /// Добавляет дочерний элемент
        /// </summary>
        /// <param name="element">Дочерний элемент</param>
        public XElementWrap AddChild(XElement element)
        {
            if (IsEmpty)
                return _empty;
            Element.Add(element);
            MakeChanged();
            // The new wrap's owner is this wrap, not the document root, so further edits through
            // it flag this wrap instead of the root.
            return new XElementWrap(this, element);
        }

        /// <summary>
        /// Перемещает элемент
        /// </summary>
        /// <param name="wrap">Перемещаемый элемент</param>
        /// <returns></returns>
        public XElementWrap MoveToChild(XElementWrap wrap)
        {
            if (IsEmpty || wrap.IsEmpty)
                return _empty;
            var child = wrap.Element;
            // The element reference is taken before Remove clears it from the wrap. The detached
            // element is then re-added under this element.
            wrap.Remove();
            return AddChild(child);
        }

        /// <summary>
        /// Добавляет элемент после текущего
        /// </summary>
        /// <param name="element">Название добавляемого элемента </param>
        public XElementWrap AddAfterSelf(string element)
        {
            return AddAfterSelf(new XElement(element));
        }

        /// <summary>
        /// Добавляет элемент после текущего
        /// </summary>
        /// <param name="element">Добавляемый элемент</param>
        public XElementWrap AddAfterSelf(XElement element)
        {
            if (IsEmpty)
                return _empty;
            Element.AddAfterSelf(element);
            MakeChanged();
            return new XElementWrap(this, element);
        }

        /// <summary>
        /// Обновляет первый дочерний элемент с данным названием, при необходимости то создает
        /// </summary>
        /// <param name="childName">Название дочернего элемента</param>
        /// <param name="newValue">Новое значение для элемента</param>
        public XElementWrap UpdateChild(XName childName, string newValue)
        {
            if (IsEmpty)
                return _empty;
            var child = Element.Element(childName);
            if (child == null)
            {
                // A missing child is created empty first, so the value comparison below always
                // runs against an existing element.
                child = new XElement(childName);
                Element.Add(child);
                MakeChanged();
            }
            if (child.Value != newValue)
            {
                child.Value = newValue;
                MakeChanged();
            }
            return this;
        }

        /// <summary>
        /// Обновляет первый аттрибут, при необходимости добавляет его
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="newValue">Новое значение аттрибута</param>
        public XElementWrap UpdateAttr(XName attrName, string newValue)
        {
            if (IsEmpty)
                return _empty;
            XAttribute attr = Element.Attribute(attrName);
            if (attr == null)
            {
                // A newly created attribute already holds the new value, so the comparison below
                // will not fire a second time for it.
                attr = new XAttribute(attrName, newValue);
                Element.Add(attr);
                MakeChanged();
            }
            if (attr.Value != newValue)
            {
                attr.Value = newValue;
                MakeChanged();
            }
            return this;
        }

        /// <summary>
        /// Обновляет первый аттрибут, при необходимости добавляет его
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="newValue">Новое значение аттрибута</param>
        public XElementWrap UpdateAttr(XName attrName, Guid newValue)
        {
            // The "D" format is 32 hex digits in hyphenated groups without braces, for example
            // 00000000-0000-0000-0000-000000000000.
            return UpdateAttr(attrName, newValue.ToString("D"));
        }

        /// <summary>
        /// Проверяет соответствие значения элемента - если нет соответсвия - возвращает пустой объект
        /// </summary>
        /// <param name="value">Значения</param>
        /// <returns>возвращаем пустой объект если нет соответствия</returns>
        public XElementWrap HasValue(string value)
        {
            if (IsEmpty)
                return _empty;

            // A missing element reads as "", so HasValue("") succeeds only on an existing element
            // whose value is empty.
            if (string.Equals(GetValue(""), value, StringComparison.CurrentCulture))
                return this;

            return _empty;
        }

        /// <summary>
        /// Переименовывает первый дочерний элемент с данным названием, при необходимости - то создает
        /// </summary>
        /// <param name="childName">Название дочернего элемента</param>
        /// <param name="newChildName">Новое имя дочернего элемента</param>
        /// <param name="defaultValue">Значение по умолчанию для нового элемента</param>
        public XElementWrap RenameChild(XName childName, XName newChildName, string defaultValue = null)
        {
            if (IsEmpty)
                return _empty; var oldWrap = First(childName);
            if (!oldWrap.IsEmpty)
            {
                // The old child's text is read before it is removed, and then written into a child
                // under the new name, which may already exist.
                string value = oldWrap.GetValue(defaultValue);
                oldWrap.Remove();
                UpdateChild(newChildName, value);
            }
            else if (defaultValue != null)
                UpdateChild(newChildName, defaultValue);
            // The owner is flagged even when nothing was found and no default was given, so the
            // document is saved regardless.
            MakeChanged();
            return this;
        }

        /// <summary>
        /// Переименовывает текущий элемент
        /// </summary>
        /// <param name="newName">Новое имя элемента</param>
        public XElementWrap Rename(XName newName)
        {
            if (IsEmpty)
                return _empty;
            if (Element.Name != newName)
            {
                Element.Name = newName;
                MakeChanged();
            }
            return this;
        }

        /// <summary>
        /// Переименовывает первый аттрибут, при необходимости - то создает
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="newAttrName">Новое имя аттрибута</param>
        /// <param name="defaultValue">Значение по умолчанию для нового аттрибута</param>
        public XElementWrap RenameAttr(XName attrName, XName newAttrName, string defaultValue = null)
        {
            if (IsEmpty)
                return _empty;
            XAttribute ata = Element.Attribute(attrName);
            if (ata != null)
            {
                string val = ata.Value;
                ata.Remove();
                UpdateAttr(newAttrName, val);
            }
            else if (defaultValue != null)
                UpdateAttr(newAttrName, defaultValue);
            // As in RenameChild, the owner is flagged even when neither attribute existed and no
            // default was applied.
            MakeChanged();

            return this;
        }

        /// <summary>
        /// Переносит значение дочернего элемента в аттрибут
        /// </summary>
        /// <param name="elementName">Название дочернего элемента - этот элемент удаляется</param>
        /// <param name="attributeName">Название аттрибута - если не указать то будет названи как у дочернего</param>
        public bool MoveToAttr(string elementName, string attributeName = null)
        {
            if (IsEmpty)
                return false;

            var oldElement = First(elementName);
            if (!oldElement.IsEmpty)
            {
                // The attribute takes the child's text, and the child is then deleted. If
                // attributeName is null, the attribute takes the child's name.
                UpdateAttr(attributeName ?? elementName, oldElement.GetValue(""));
                oldElement.Remove();
                return true;
            }
            return false;
        }

        #endregion XLINQ Wrappers

        #region Получение значений

        /// <summary>
        /// Возвращает значение основного поля
        /// </summary>
        /// <param name="defaultValue">Возвращается - если нет элеменнта</param>
        /// <returns>Значение основного после</returns>
        public string GetValue(string defaultValue = "")
        {
            if (IsEmpty)
                return defaultValue;
            return Element.Value;
        }

        /// <summary>
        /// Возвращает значение основного поля
        /// </summary>
        /// <param name="defaultValue">Возвращается - если значение пустое или нет элеменнта</param>
        /// <returns>Значение основного после</returns>
        public int GetInt(int defaultValue = 0)
        {
            if (IsEmpty)
                return defaultValue;
            int ret;
            if (!int.TryParse(Element.Value, out ret))
                return defaultValue;
            return ret;
        }

        /// <summary>
        /// Возвращает значение основного поля
        /// </summary>
        /// <returns>Значение основного после</returns>
        public int? GetNullableInt()
        {
            if (IsEmpty)
                return null;
            int ret;
            if (!int.TryParse(Element.Value, out ret))
                return null;
            return ret;
        }

        /// <summary>
        /// Возвращает значение основного поля
        /// </summary>
        /// <param name="defaultValue">Возвращается - если значение пустое или нет элеменнта</param>
        /// <returns>Значение основного после</returns>
        public bool GetBool(bool defaultValue = false)
        {
            if (IsEmpty)
                return defaultValue;
            bool ret;
            if (!bool.TryParse(Element.Value, out ret))
                return defaultValue;
            return ret;
        }

        /// <summary>
        /// Возвращает значение основного поля
        /// </summary>
        /// <returns>Значение основного после</returns>
        public Guid GetGuid()
        {
            if (IsEmpty)
                return Guid.Empty;
            Guid ret;
            if (!Guid.TryParse(Element.Value, out ret))
                return Guid.Empty;
            return ret;
        }

        /// <summary>
        /// Возвращает значение аттрибута
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="defaultValue">Возвращается - если нет аттрибута</param>
        /// <returns>Значение аттрибута</returns>
        public string GetAttrValue(XName attrName, string defaultValue = "")
        {
            if (IsEmpty || Element.Attribute(attrName) == null)
                return defaultValue;
            return Element.Attribute(attrName).Value;
        }

        /// <summary>
        /// Проверяет наличие аттрибута
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <returns>Признак наличия аттрибута</returns>
        public bool HasAttribute(XName attrName)
        {
            return !IsEmpty && Element.Attribute(attrName) != null;
        }

        /// <summary>
        /// Возвращает значение аттрибута
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="defaultValue">Возвращается - если значение пустое или нет аттрибута</param>
        /// <returns>Значение аттрибута</returns>
        public int GetInt(XName attrName, int defaultValue = 0)
        {
            if (IsEmpty || Element.Attribute(attrName) == null)
                return defaultValue;
            int value;
            if (!int.TryParse(Element.Attribute(attrName).Value, out value))
                return defaultValue;
            return value;
        }

        /// <summary>
        /// Возвращает значение аттрибута
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="defaultValue">Возвращается - если значение пустое или нет аттрибута</param>
        /// <returns>Значение аттрибута</returns>
        public bool GetBool(XName attrName, bool defaultValue = false)
        {
            if (IsEmpty || Element.Attribute(attrName) == null)
                return defaultValue;
            bool value;
            if (!bool.TryParse(Element.Attribute(attrName).Value, out value))
                return defaultValue;
            return value;
        }

        /// <summary>
        /// Возвращает значение аттрибута
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <returns>Значение аттрибута</returns>
        public Guid GetGuid(XName attrName)
        {
            if (IsEmpty || Element.Attribute(attrName) == null)
                return Guid.Empty;
            Guid value;
            if (!Guid.TryParse(Element.Attribute(attrName).Value, out value))
                return Guid.Empty;
            return value;
        }

        #endregion Получение значений

        /// <summary>
        /// Устанавливает признак удаления текущего набора элементов
        /// </summary>
        internal void RemoveRoot()
        {
            if (IsEmpty)
                return;
            // The container is marked first, so the next Save blanks its stored XML instead of
            // writing the emptied document.
            var container = GetContainer();
            if (container != null)
                container.SetNeedRemove();
            Remove();
        }

        /// <summary>
        /// упорядочивает элементы по списку имен если их больше чем один
        /// не упорядоченные элементы не изменяеются ни в каком порядке
        /// если элемент не найден он пропускается
        /// </summary>
        /// <param name="elemntNames">List of element names to ordering</param>
        /// <returns></returns>
        public XElementWrap OrderElements(XNamespace nmps, params string[] elemntNames)
        {
            if (IsEmpty)
                return this;
            // Ordering only happens when there are at least two children.
            if (Element.Elements().Many())
            {
                // Names are processed in reverse and each one is moved to the front, so the final
                // order follows the list. For names a,b,c, c goes first, then b before it, then a,
                // giving a,b,c. Only the first child of each name moves, and unlisted children
                // stay after them in their old order.
                foreach (string elemName in Enumerable.Reverse(elemntNames))
                {
                    XElement el = Element.Element(nmps + elemName);
                    if (el != null)
                    {
                        el.Remove();
                        Element.AddFirst(el);
                    }
                }
                // The document is flagged even when no element actually moved.
                MakeChanged();
            }
            return this;
        }

        /// <summary>
        /// Преобразует в строку - так же как ToString элемента - но с проверкой на пустоту
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Преобразует в строку - так же как ToString элемента - но с проверкой на пустоту
        /// </summary>
        /// <returns></returns>
        public string ToString(bool formatting)
        {
            if (IsEmpty)
                return "";
            return formatting ? Element.ToString() : Element.ToString(SaveOptions.DisableFormatting);
        }

        internal void Update(Func<string, string> updateValue)
        {
            Update(updateValue(GetValue("")));
        }

        /// <summary>
        /// Помечает все контейнеры на удаление
        /// </summary>
        /// <param name="containers"></param>
        public static List<XMLContainer> RemoveAll(List<XMLContainer> containers)
        {
            containers.ForEach(c => c.SetNeedRemove());
            return containers;
        }
    }

    public static class XElementWrapCollectionExtension
    {
        #region XLINQ Wrappers

        /// <summary>
        /// Обновляет первый аттрибут, при необходимости добавляет его
        /// </summary>
        /// <param name="attrName">Название аттрибута</param>
        /// <param name="attrValue">Новое значение аттрибута</param>
        public static IEnumerable<XElementWrap> UpdateAttr(this IEnumerable<XElementWrap> elements, XName attrName, string attrValue)
        {
            if (elements == null)
                return new XElementWrap[] { };
            return elements.Select(e => e.UpdateAttr(attrName, attrValue)).ToArray();
        }

        /// <summary>
        /// Возвращает первый дочерний элемент с данным названием для каждого элемента
        /// </summary>
        /// <param name="name">Название элемента</param>
        /// <returns>Список дочерних элементов</returns>
        public static IEnumerable<XElementWrap> First(this IEnumerable<XElementWrap> elements, XName name)
        {
            if (elements == null)
                return new XElementWrap[] { };
            return elements.Select(e => e.First(name));
        }

        /// <summary>
        /// Возвращает первый дочерний элемент с данным названием и значением аттрибута для каждого элемента
        /// </summary>
        /// <param name="elementName">Название элемента</param>
        /// <returns>Список дочерних элементов</returns>
        public static IEnumerable<XElementWrap> First(this IEnumerable<XElementWrap> elements, XName elementName, XName attrName, string attrValue = null)
        {
            if (elements == null)
                return new XElementWrap[] { };
            return elements.Select(e => e.First(elementName, attrName, attrValue));
        }

        #endregion XLINQ Wrappers

        /// <summary>
        /// Возвращает все дочерние элементы с данным названием для каждого элемента - 
        /// суммирует результат поиска
        /// </summary>
        /// <param name="name">Название элемента</param>
        /// <returns>Список дочерних элементов</returns>
        public static IEnumerable<XElementWrap> Where(this IEnumerable<XElementWrap> elements, XName name)
        {
            if (elements == null)
                return new XElementWrap[] { };
            return elements.SelectMany(e => e.Where(name));
        }

        /// <summary>
        /// Возвращает все дочерние элементы с данным названием и значением аттрибута для каждого элемента - результат поиска суммируется
        /// </summary>
        /// <param name="elementName">Название элемента</param>
        /// <param name="attrName">Название аттрибута</param>
        ///  <param name="attrValue">Значение аттрибута (если не задано, то фильтра по значению - не будет)</param>
        /// <returns>Список дочерних элементов</returns>
        public static IEnumerable<XElementWrap> Where(this IEnumerable<XElementWrap> elements, XName elementName, XName attrName, string attrValue = null)
        {
            if (elements == null)
                return new XElementWrap[] { };
            return elements.SelectMany(e => e.Where(elementName, attrName, attrValue));
        }

        /// <summary>
        /// Возвращает все дочерние элементы с данным названием для каждого элемента - 
        /// суммирует результат поиска
        /// </summary>
        /// <param name="name">Название элемента</param>
        /// <returns>Список дочерних элементов</returns>
        public static IEnumerable<XElementWrap> All(this IEnumerable<XElementWrap> elements, XName name)
        {
            if (elements == null)
                return new XElementWrap[] { };
            return elements.SelectMany(e => e.All(name));
        }

        /// <summary>
        /// Проверяет значение всех элементов
        /// </summary>
        /// <param name="value">Значения</param>
        /// <returns></returns>
        public static IEnumerable<XElementWrap> HasValue(this IEnumerable<XElementWrap> elements, string value)
        {
            // Only the elements whose value matches are returned.
            if (elements == null)
                return new XElementWrap[] { };
            return elements.Where(e => !e.HasValue(value).IsEmpty).ToArray();
        }

        #region new elements extension

        private static IEnumerable<XElementWrap> InternalForEach(this IEnumerable<XElementWrap> elements, Action<XElementWrap> method)
        {
            if (elements == null)
                return new XElementWrap[] { };
            // The sequence is enumerated here, and the caller then gets the same sequence back.
            // Lazy sources are evaluated again when the caller enumerates the result.
            elements.ForEach(e => method(e));
            return elements;
        }

        public static IEnumerable<XElementWrap> Update(this IEnumerable<XElementWrap> elements, string value)
        {
            return elements.InternalForEach(e => e.Update(value));
        }

        public static IEnumerable<XElementWrap> Update(this IEnumerable<XElementWrap> elements, Func<string, string> updateValue)
        {
            return elements.InternalForEach(e => e.Update(updateValue));
        }

        #endregion new elements extension

        #region other elements extension

        public static IEnumerable<XElementWrap> Remove(this IEnumerable<XElementWrap> elements)
        {
            // The sequence is materialised before removing. Removing while lazily walking XML
            // descendants would break the enumeration.
            return elements.ToArray().InternalForEach(e => e.Remove());
        }

        public static IEnumerable<XElementWrap> Rename(this IEnumerable<XElementWrap> elements, XName newName)
        {
            return elements.InternalForEach(e => e.Rename(newName));
        }

        #endregion other elements extension
    }
}
