using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.InsightDataBaseManager;

using WcfDataService.Code.ReportGenerator;

namespace WcfDataService.Code.AlertsDistribution.Code
{
	/// <summary>
	/// Describes one alert document and decides whether a new message for it may be sent, given
	/// earlier messages grouped by key.
	/// </summary>
	internal abstract class BaseAlertDescriptor
	{
		public DateTime StartTime;

		public BaseAlertDocument Document
		{
			get
			{
				return _document;
			}
		}

		/// <summary>
		/// False when no resend condition is enabled, so CheckAlert then allows every message.
		/// </summary>
		public bool HasCheck
		{
			get
			{
				return Document.SendCondition.SameIssuedEnabled || Document.SendCondition.UntilSameResolvedEnabled ||
				       Document.SendCondition.FromSameEnabled;
			}
		}

		public DateTime LastModificationTime
		{
			get
			{
				return _lastModificationTime;
			}
		}

		protected ProjectStorageHolder Project
		{
			get
			{
				return WebServiceProvider.Instance.GetProjectHolder(new ComponentToken(Session.Id,
					_projectId));
			}
		}

		protected Session Session { get { return _session.Session; } }

		/// <summary>
		/// The key must match the one used to group old messages in the dictionary passed to
		/// CheckAlert.
		/// </summary>
		public abstract object GetAlertMessageKey(BaseAlertMessage alertMessage);

		public virtual string AlertMessageText
		{
			get { return ((DocumentBase)Document).Name; }
		}

		/// <summary>
		/// The conditions are tested in order, and the first one that blocks wins. With no earlier
		/// messages for the key, the alert is always allowed.
		/// </summary>
		public bool CheckAlert(BaseAlertMessage alertMessage,
			Dictionary<object, List<BaseAlertMessage>> allOldAlertMessages)
		{
			// если дополнительных проверок нет и старых сообщений нет, то пропускаем
			// проверяем данные на основании старых сообщений из БД
			if (!HasCheck) {
				return true;
			}
			object key = GetAlertMessageKey(alertMessage);
			List<BaseAlertMessage> oldAlertMessages;
			if (!allOldAlertMessages.TryGetValue(key, out oldAlertMessages) || oldAlertMessages.Count == 0) {
				return true;
			}
			// каждую проверку можно было бы запихнуть в свой метод, но так должно хорошо читаться
			// пункт 1
			if (Document.SendCondition.SameIssuedEnabled) {
				return false;
			}
			//! алерт запрещен к повторной отправке и уже был отослан после за прошедший обрабатываемый период и
			//! с тех пор не отменён(не появилось опережающих его отмен)
			if (Document.SendCondition.UntilSameResolvedEnabled &&
			    oldAlertMessages.Any(message => message.State != EAlertStatus.Resolved)) {
				return false;
			}
			//! алерт запрещен к повторной отправке в течении последующего времени начинант с последней его отправки за последней обработанный промежуток времени
			if (Document.SendCondition.FromSameEnabled) {
				// Blocks until the interval has passed since the latest earlier message. For
				// example, with a last send at 10:00 and a 30-minute interval, 10:30 is still
				// blocked (>=) and 10:31 passes.
				if (oldAlertMessages.Max(message => message.Moment)
				    .AddDateTimeDuration(Document.SendCondition.FromSameInterval) >= alertMessage.Moment) {
					return false;
				}
			}
			return true;
		}

		protected BaseAlertDescriptor(BaseAlertDocument aDocument, DateTime lastModificationTime,
			Guid projectId, AutoSession session)
		{
			_document = aDocument;
			_lastModificationTime = lastModificationTime;
			_projectId = projectId;
			_session = session;
		}

		// Для определения начала периода, в течении которого (до момента выполнения процедуры алертов при
		// ошибке возникшей в текущем времени) должны найтись все не отправленные алерты. В зависимости от разового алерта или от повторяемого
		// период нужно отсчитывать начиная от начала данного алерта или промежутка, когда он генерировался
		public DateTime GetFromDateTime(DateTime nowTime)
		{
			return Document.GetFromDateTime(nowTime);
		}

		private readonly BaseAlertDocument _document;
		private readonly DateTime _lastModificationTime;
		private readonly Guid _projectId;
		private readonly AutoSession _session;
	}
}
