/*
 * Exception for an unauthorized failure. Each of its four constructors passes its arguments
 * straight to Exception, and the protected one restores an instance from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    [Serializable()]
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException() : base() { }
        public UnauthorizedException(string message) : base(message) { }
        protected UnauthorizedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public UnauthorizedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
