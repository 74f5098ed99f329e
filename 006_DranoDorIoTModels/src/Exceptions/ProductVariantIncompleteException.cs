/*
 * Defines an exception type whose three constructors pass their arguments unchanged to the base
 * Exception.
 */
using System;

namespace DranoDor.IoT.Models.Exceptions
{
    class ProductVariantIncompleteException : Exception
    {
        public ProductVariantIncompleteException()
        {
        }
        public ProductVariantIncompleteException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Keeps the causing exception as InnerException.
        /// </summary>
        public ProductVariantIncompleteException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
