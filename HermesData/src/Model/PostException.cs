/*
 * Holds a dealer code and a message for an exception post.
 */
using System;

namespace Hermes.Data.Model
{
    public class PostException
    {
        public System.Int32 CodConc { get; set; }
        public string Message { get; set; }
    }
}
