using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Описывает информацию о таблице для запроса информации о процессах.
    /// </summary>
    internal sealed class ProcessQueryTables
    {
        private ProcessQueryTables(string instances, string steps, bool? global)
        {
            // An empty name is rejected the same way as null, with ArgumentNullException rather
            // than ArgumentException.
            if (string.IsNullOrEmpty(instances)) { throw new ArgumentNullException(nameof(instances)); }
            if (string.IsNullOrEmpty(steps)) { throw new ArgumentNullException(nameof(steps)); }
            InstancesTableName = instances;
            StepsTableName = steps;
            // Three states are held in one nullable flag: null means the process's default tables,
            // false means local temporary tables, and true means global temporary tables.
            IsGlobalTemporaryCore = global;
        }

        /// <summary>
        /// Возвращает имя таблицы экземпляров.
        /// </summary>
        public string InstancesTableName { get; }

        /// <summary>
        /// Возвращает имя таблицы шагов.
        /// </summary>
        public string StepsTableName { get; }

        private bool? IsGlobalTemporaryCore { get; }

        /// <summary>
        /// Возвращает значение свойства, указывающее, является ли таблица глобальной временной.
        /// </summary>
        /// <value><c>True</c> - если таблица является глобальной временной, в противном случае - <c>false</c>.</value>
        public bool IsGlobalTemporary => IsGlobalTemporaryCore == true;

        /// <summary>
        /// Возвращает значение свойства, указывающее, является ли таблица локальной.
        /// </summary>
        /// <value><c>True</c> - если таблица является локальной, в противном случае - <c>false</c>.</value>
        public bool IsLocalTemporary => IsGlobalTemporaryCore == false;

        /// <summary>
        /// Возвращает значение свойства, указывающее, является ли таблица временной.
        /// </summary>
        /// <value><c>True</c> - если таблица является временной, в противном случае - <c>false</c>.</value>
        public bool IsTemporary => IsGlobalTemporaryCore != null;

        /// <summary>
        /// Создает таблицу.
        /// </summary>
        /// <param name="tableName">Название таблицы.</param>
        /// <param name="databaseName">Название базы данных. Если названия базы данных отсутствует, используется Database по умолчанию.</param>
        /// <returns>Объект класса <see cref="SqlTable"/>, данные о таблице (название таблицы и базы данных).</returns>
        private SqlTable CreateTable(string tableName, string databaseName = null)
        {
            // Both table flags are derived from the same nullable value, so a table is never
            // marked both local and global temporary. For default tables, both flags are false.
            return new SqlTable(tableName, databaseName) { IsLocalTemporaryTable = IsLocalTemporary, IsGlobalTemporaryTable = IsGlobalTemporary };
        }

        /// <summary>
        /// Создает таблицу экземпляров.
        /// </summary>
        /// <param name="databaseName">Название базы данных. Если названия базы данных отсутствует, используется Database по умолчанию.</param>
        /// <returns>Объект класса <see cref="SqlTable"/>, данные финальной таблицы (название таблицы и базы данных).</returns>
        public SqlTable CreateInstancesTable(string databaseName = null) => CreateTable(InstancesTableName, databaseName);

        /// <summary>
        /// Создает таблицу шагов экземпляров.
        /// </summary>
        /// <param name="databaseName">Название базы данных. Если названия базы данных отсутствует, используется Database по умолчанию.</param>
        /// <returns>Объект класса <see cref="SqlTable"/>, данные финальной таблицы (название таблицы и базы данных).</returns>
        public SqlTable CreateStepsTable(string databaseName = null) => CreateTable(StepsTableName, databaseName);

        /// <summary>
        /// Возвращает значения таблиц по умолчанию для указанного процесса.
        /// </summary>
        /// <param name="process">Объект бизнес-процесса.</param>
        /// <returns>Экземпляр класса <see cref="ProcessQueryTables"/>, содержащий значения таблиц по умолчанию для указанного процесса.</returns>
        public static ProcessQueryTables Default(Process process)
        {
            if (process == null) { throw new ArgumentNullException(nameof(process)); }
            // The process's own table names are used as they are. If DBName or StepDBName is null
            // or empty, the constructor throws ArgumentNullException.
            string instances = process.DBName;
            string steps = process.StepDBName;
            // Null marks the pair as non-temporary, so IsTemporary is false for default tables.
            return new ProcessQueryTables(instances, steps, null);
        }

        /// <summary>
        /// Создает локальные временные таблицы для экземпляров и шагов.
        /// </summary>
        /// <param name="instances">Имя таблицы, содержащей информацию об экземпляре.</param>
        /// <param name="steps">Имя таблицы, содержащей информацию о шаге процесса.</param>
        /// <returns>Экземпляр класса <see cref="ProcessQueryTables"/>, содержащий информацию о таблицах для запроса.</returns>
        public static ProcessQueryTables LocalTemporary(string instances, string steps)
        {
            // False gives IsLocalTemporary true while IsGlobalTemporary stays false.
            return new ProcessQueryTables(instances, steps, false);
        }

        /// <summary>
        /// Создает глобальные временные таблицы для экземпляров и шагов.
        /// </summary>
        /// <param name="instances">Имя таблицы, содержащей информацию об экземпляре.</param>
        /// <param name="steps">Имя таблицы, содержащей информацию о шаге процесса.</param>
        /// <returns>Экземпляр класса <see cref="ProcessQueryTables"/>, содержащий информацию о таблицах для запроса.</returns>
        public static ProcessQueryTables GlobalTemporary(string instances, string steps)
        {
            // True gives IsGlobalTemporary true while IsLocalTemporary stays false. In both
            // temporary cases, IsTemporary is true.
            return new ProcessQueryTables(instances, steps, true);
        }
    }
}
