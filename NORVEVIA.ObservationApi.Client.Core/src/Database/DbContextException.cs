/*
 * An exception type whose constructors all pass message, inner exception or serialized state
 * unchanged to System.Exception, adding no data of its own.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DbContextException : Exception
    {
        public DbContextException()
        {
        }

        public DbContextException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Runtime serialization calls this constructor to rebuild the exception from stored state.
        /// </summary>
        protected DbContextException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public DbContextException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
