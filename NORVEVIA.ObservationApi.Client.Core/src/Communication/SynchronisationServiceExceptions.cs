/*
 * Defines two serializable exception types for the synchronisation service, each exposing the four
 * standard Exception constructors and passing every argument straight to the base class.
 */
using System;
using System.Runtime.Serialization;
using NORVEVIA.ObservationApi.DataTransferObjects;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    [Serializable()]
    public class SynchronisationServiceException : Exception
    {
        public SynchronisationServiceException() : base() { }
        public SynchronisationServiceException(string message) : base(message) { }
        /// <summary>
        /// This protected constructor lets the runtime rebuild the exception from serialized data,
        /// as the Serializable attribute expects.
        /// </summary>
        protected SynchronisationServiceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public SynchronisationServiceException(string message, Exception innerException) : base(message, innerException) { }
    }
    [Serializable()]
    public class SynchronisationServiceTimoutException : Exception
    {
        public SynchronisationServiceTimoutException() : base() { }
        public SynchronisationServiceTimoutException(string message) : base(message) { }
        protected SynchronisationServiceTimoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public SynchronisationServiceTimoutException(string message, Exception innerException) : base(message, innerException) { }
    }
}
