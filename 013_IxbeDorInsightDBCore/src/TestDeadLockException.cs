/*
 * Exception with a settable IsTransient flag and only the default constructor.
 */
using System;

namespace IxbeDor.Insight.DBCore
{
    public  class TestDeadLockException : Exception
    {
        public bool IsTransient { get; set; }
    }
}
