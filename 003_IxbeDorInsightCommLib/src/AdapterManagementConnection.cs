/*
 * Serves one accepted client socket: each request string is parsed into a TransportCommand, passed
 * to the IAdapterManager, and the result is serialized back as the response string. Any failure in
 * parsing, dispatch or serialization is logged and turned into a serialized ExceptionResponse, so
 * the client always gets a reply rather than a dropped connection.
 */
using System.Net.Sockets;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using System;
using log4net;

namespace IxbeDor.Insight.CommLib
{
    public interface IAdapterManager
    {
        /// <summary>
        /// AdapterManagementProxy also implements this, so a remote proxy can stand wherever a
        /// manager is expected.
        /// </summary>
        TransportCommand SendCommand(TransportCommand command);
    }

    public class AdapterManagementConnection : AsyncConnection
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdapterManagementConnection));
        private readonly IAdapterManager _manager;

        public AdapterManagementConnection(Socket s, IAdapterManager manager) : base(s)
        {
            _manager = manager;
        }

        public override string ProcessRequest(string request)
        {
            string responce;

            try
            {
                TransportCommand command = CommunicationUtils.CreateCommand(request);
                TransportCommand resultCommand = _manager.SendCommand(command);
                responce = CommunicationUtils.GetResponce(resultCommand);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
                responce = CommunicationUtils.GetResponce(new ExceptionResponse(e.Message, e));
            }
            return responce;
        }
    }
}
