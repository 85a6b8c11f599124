/*
 * Exception that carries only a message, passed to the base class.
 */
using System;

namespace Service.Ezdrp
{
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }
}
