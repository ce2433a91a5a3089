/*
 * Wraps a WCF client for the Insight data service: the constructor builds a binding and opens one
 * channel, Login returns the session id that GetUserProjects and GetProjectDef take, and Dispose
 * shuts the factory. The static constructor relaxes HTTPS certificate checks for loopback
 * requests, once per application domain. Login and GetUserProjects log success or failure at debug
 * level and rethrow any exception unchanged.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt;
using IxbeDor.Insight.Common.Login;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54
{
	internal class InsightDataServiceExt : IDisposable
	{
		private readonly ChannelFactory<IDataServiceExt> _channelFactory;
		private readonly IDataServiceExt _service;

		static InsightDataServiceExt()
		{
			// This code is to fix self signed certs for HTTPS connection
			// http://msdn.microsoft.com/en-us/library/bb870150(v=vs.110).aspx
			System.Net.ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, errors) =>
			{
				if (errors == System.Net.Security.SslPolicyErrors.None)
					return true;
				var request = sender as System.Net.HttpWebRequest;
				return request != null && request.RequestUri.IsLoopback;
			};
		}

		public InsightDataServiceExt(string url, double timeoutSeconds = 20)
		{
			// Messages are buffered and capped at 500000 bytes, reader quotas are at their
			// maximum, and timeoutSeconds (20 by default) applies to both sending and receiving.
			var basicHttpBinding = new BasicHttpBinding
				{
					MaxBufferSize = 500000,
					MaxReceivedMessageSize = 500000,
					ReaderQuotas =
						{
							MaxArrayLength = int.MaxValue,
							MaxDepth = int.MaxValue,
							MaxStringContentLength = int.MaxValue,
							MaxBytesPerRead = int.MaxValue,
							MaxNameTableCharCount = int.MaxValue,
						},
					TransferMode = TransferMode.Buffered,
					ReceiveTimeout = TimeSpan.FromSeconds(timeoutSeconds),
					SendTimeout = TimeSpan.FromSeconds(timeoutSeconds)
				};

			if (url.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
			{
				basicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
			}

			var customBinding = new CustomBinding(basicHttpBinding);

			_channelFactory = new ChannelFactory<IDataServiceExt>(customBinding, new EndpointAddress(url));
			// This one channel serves every later call on the instance.
			_service = _channelFactory.CreateChannel();
		}

		public void Dispose()
		{
			// A faulted factory is not closed; the finally then aborts it, as it does when Close
			// throws and leaves the factory unclosed.
			try
			{
				if (_channelFactory.State != CommunicationState.Faulted)
					_channelFactory.Close();
			}
			finally
			{
				if (_channelFactory.State != CommunicationState.Closed)
					_channelFactory.Abort();
			}
		}

		public string Login(string login, string password)
		{
			var dic = new List<ArrayOfKeyValueOfstringArrayOfstringty7Ep6D1KeyValueOfstringArrayOfstringty7Ep6D1>();
			
			// Account properties for the current Windows identity go in first, then Login,
			// Password and Identity entries are appended; each value is a string array.
			WindowsAuthenticationHelper.FillAccountProperties(WebSitesHelper.GetInsightAdminConfig(), WindowsIdentity.GetCurrent(), dic);

			dic.Add(new ArrayOfKeyValueOfstringArrayOfstringty7Ep6D1KeyValueOfstringArrayOfstringty7Ep6D1 { Key = "Login", Value = new[] { login } });
			dic.Add(new ArrayOfKeyValueOfstringArrayOfstringty7Ep6D1KeyValueOfstringArrayOfstringty7Ep6D1 { Key = "Password", Value = new[] { password } });
			dic.Add(new ArrayOfKeyValueOfstringArrayOfstringty7Ep6D1KeyValueOfstringArrayOfstringty7Ep6D1 { Key = "Identity", Value = new[] { WindowsIdentity.GetCurrent().Name } });

			var parms = new ParametersDictionary
				{
					Dictionary = dic.ToArray(),
					ApplicationType = EApplicationType.Admin, 
					ApplicationTypeSpecified = true
				};
			try
			{
				var resp = _service.Login(new LoginRequest(parms));
				Logger.LogMessage_Debug(string.Format("InsightDataServiceExt.Login({0}) succeeded.", login));
				// The returned string is the session id passed to GetUserProjects and
				// GetProjectDef.
				return resp.LoginResult;
			}
			catch (Exception ex)
			{
				Logger.LogMessage_Debug(string.Format("InsightDataServiceExt.Login({0}) failed. "+ ex.Message, login));
				throw;
			}
		}

		public ProjectDefinition[] GetUserProjects(string sessionId)
		{
			try
			{
				var resp = _service.GetUserProjects(new GetUserProjectsRequest(sessionId));

				var result = resp.GetUserProjectsResult;
				Logger.LogMessage_Debug("InsightDataServiceExt.GetUserProjects() returned: " +
					string.Join(", ", result.Select(c => c.Name)));
				return result;
			}
			catch (Exception ex)
			{
				Logger.LogMessage_Debug(string.Format("InsightDataServiceExt.GetUserProjects() failed. " + ex.Message));
				throw;
			}
		}

		public ProjectDef GetProjectDef(string sessionId, string projectId)
		{
			try
			{
				var resp = _service.GetProjectDefinition(new GetProjectDefinitionRequest(sessionId, projectId));
				return resp.GetProjectDefinitionResult;
			}
			catch
			{
				throw;
			}
		}
	}
}
