/*
 * Wraps another exception, reusing its message and keeping it as InnerException.
 */
using System;

namespace GARRERIA.Base.Systems
{
    public class GARRERIAException : Exception
    {
        public GARRERIAException(Exception e)
            : base(e.Message, e)
        {
        }
    }
}
