/*
 * A custom exception type whose three constructors pass their arguments unchanged to the matching
 * Exception constructors.
 */
using System;

namespace DranoDor.IoT.API.Exceptions
{
    /// <summary>
    /// With no access modifier the class is internal, so only its own assembly can catch it by this
    /// type.
    /// </summary>
    class ParameterIncompleteException : Exception
    {
        public ParameterIncompleteException() : base() { }
        public ParameterIncompleteException(string message) : base(message) { }
        public ParameterIncompleteException(string message, Exception inner) : base(message, inner) { }

    }
}
