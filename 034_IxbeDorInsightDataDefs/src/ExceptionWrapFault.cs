/*
 * Carries an exception across a WCF fault as text: the constructor stores the exception and its
 * ToString output, and only that text is a data member. CreateException wraps it in a typed
 * FaultException, using the exception's message as the reason.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;


namespace IxbeDor.Insight.DataDefs
{
    [DataContract]
    public class ExceptionWrapFault<T> where T: Exception
    {
        private string exceptionInfo;
        public ExceptionWrapFault(T exception)
        {
            Exception = exception;
            ExceptionInfo = exception.ToString();
        }

        [DataMember]
        public string ExceptionInfo
        {
            get { return exceptionInfo; }
            private set { exceptionInfo = value; }
        }

        public static Exception CreateException(T exception)
        {
            return new FaultException<ExceptionWrapFault<T>>( new ExceptionWrapFault<T>( exception ), exception.Message );
        }
        
        public override string ToString()
        {
            return ExceptionInfo;
        }
        
        /// <summary>
        /// This property is not a data member, so it is not serialized and only the side that built
        /// the fault holds it.
        /// </summary>
        public T Exception { get; private set; }
    }
}
