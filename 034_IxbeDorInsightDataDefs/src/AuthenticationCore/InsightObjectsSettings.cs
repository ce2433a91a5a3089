using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    [DataContract]
    [DocumentSerialization(DocumentSerializationEngine.Empty, IsSingleton = true, DocumentBuilder = typeof(EmptyDocumentBuilder),
        DocumentType = EDocumentType.Data, Category = "InsightObjectsSettings"
        )]
    public class InsightObjectsSettings : InsightObject
    {
        /// <summary>
        /// State of individual item.
        /// </summary>
        private enum ItemState
        {
            Insert = 0,
            Update,
            Delete,
        }

        public static readonly Guid InsightObjectsSettingsId = new Guid("{3F1C28D5-8770-48F8-97CF-743000542E56}");

        private Dictionary<string, string> _settingsByName = new Dictionary<string, string>();
        private Dictionary<string, ItemState> _itemsState = new Dictionary<string, ItemState>();

        private object _syncLock = new object();

        public InsightObjectsSettings()
        {
            Name = "InsightObjectsSettings";
            Id = InsightObjectsSettingsId;
        }

        public InsightObjectsSettings(IDictionary<string, string> settings) : this()
        {
            _settingsByName = new Dictionary<string, string>(settings);
        }

        /// <summary>
        /// Gets the string value of setting by name.
        /// </summary>
        /// <param name="name">The name of setting.</param>
        /// <param name="defaultValue">The default value which is returned if setting does not exist. (optional)</param>
        /// <returns> 
        /// Setting value.
        /// Default value if setting does not exist.
        /// </returns>
        public string GetValue(string name, string defaultValue = null)
        {
            lock (_syncLock)
            {
                // GetValueOrDefault is not shown; the dictionary starts empty when the settings
                // come from the parameterless constructor.
                return _settingsByName.GetValueOrDefault(name, defaultValue);
            }
        }

        /// <summary>
        /// Adds <paramref name="value"/> of the setting <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of setting.</param>
        /// <param name="value">The value of setting.</param>
        public void SetValue(string name, string value)
        {
            lock (_syncLock)
            {
                // The state is taken before the write, because afterwards every name would already
                // look like an existing key.
                var oldState = _settingsByName.ContainsKey(name) ? ItemState.Update : ItemState.Insert;

                _settingsByName[name] = value;
                // Only the first change since the last reset is kept, so a name inserted and then
                // set again still reports as an insert, not an update.
                if (!_itemsState.ContainsKey(name))
                    _itemsState[name] = oldState;
            }
        }

        /// <summary>
        /// Gets the typed value of setting by name.
        /// </summary>
        /// <typeparam name="T">Type of returned value.</typeparam>
        /// <param name="settingName">The name of setting.</param>
        /// <param name="defaultValue">The default value which is returned if setting does not exist, or conversion is not possible. (optinonal)</param>
        /// <returns>
        /// Setting value converted to typed value.
        /// Default value if setting does not exist, or conversion is not possible.
        /// </returns>
        public T GetValue<T>(string settingName, T defaultValue)
            where T : IConvertible
        {
            // A missing setting returns the caller's default before any conversion, so null never
            // reaches the converter.
            var strValue = GetValue(settingName);
            if (strValue == null)
                return defaultValue;

            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
            // A type with no usable converter is a caller error and throws, unlike a bad string
            // value, which falls back to the default.
            if (converter == null)
                throw new ArgumentOutOfRangeException(String.Format("Type converter is not found for type '{0}'.", typeof(T).Name));

            T result;
            try
            {
                result = (T)converter.ConvertFromString(strValue);
            }
            catch
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// Gets the integer value of setting by name.
        /// </summary>
        /// <param name="settingName">The name of setting.</param>
        /// <param name="defaultValue">The default value which is returned if setting does not exist, or conversion is not possible. (optinonal)</param>
        /// <returns>
        /// Setting value converted to integer value.
        /// Default value if setting does not exist, or conversion is not possible.
        /// </returns>
        public int GetIntValue(string settingName, int defaultValue)
        {
            int result;
            // A missing setting passes null to TryParse, which fails, so the default is returned.
            if (!int.TryParse(GetValue(settingName), out result))
                result = defaultValue;

            return result;
        }

        /// <summary>
        /// Gets the boolean value of setting by name.
        /// </summary>
        /// <param name="settingName">The name of setting.</param>
        /// <param name="defaultValue">The default value which is returned if setting does not exist, or conversion is not possible. (optinonal)</param>
        /// <returns>
        /// Setting value converted to boolean value.
        /// Default value if setting does not exist, or conversion is not possible.
        /// </returns>
        public bool GetBoolValue(string settingName, bool defaultValue)
        {
            bool result;
            // bool.TryParse accepts only "True" or "False" in any case, with surrounding
            // whitespace; "1" or "yes" gives the default.
            if (!bool.TryParse(GetValue(settingName), out result))
                result = defaultValue;

            return result;
        }

        /// <summary>
        /// Gets all settings.
        /// </summary>
        /// <returns>Dictionary with settings.</returns>
        public Dictionary<string, string> GetAllSettings()
        {
            // Returns a copy so callers cannot change the store; the read takes the lock.
            lock (_syncLock)
            {
                return new Dictionary<string, string>(_settingsByName);
            }
        }

        #region Changes support

        /// <summary>
        /// Reads the change map under the lock.
        /// </summary>
        private HashSet<string> GetItemsNameByState(ItemState state)
        {
            lock (_syncLock)
                return _itemsState.Where(kv => kv.Value == state).Select(kv => kv.Key).ToHashSet();
        }

        /// <summary>
        /// Gets the inserted items' name.
        /// </summary>
        public HashSet<string> GetInsertedItemsName()
        {
            return GetItemsNameByState(ItemState.Insert);
        }

        /// <summary>
        /// Gets the updated items' name.
        /// </summary>
        public HashSet<string> GetUpdatedItemsName()
        {
            return GetItemsNameByState(ItemState.Update);
        }

        /// <summary>
        /// Resets the state.
        /// </summary>
        /// <param name="key">The key.</param>
        public void ResetState(string key)
        {
            lock (_syncLock)
            {
                // Clears the change mark for one name, usually after it is persisted; a later
                // SetValue records it again as an update.
                _itemsState.Remove(key);
            }
        }

        #endregion
    }
}
