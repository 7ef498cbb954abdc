/*
 * Wraps a Nakama INError as an exception, keeping the error itself in NError.
 */
using System;
using Nakama;

namespace Cloud
{
    public class NakamaException : Exception
    {
        public readonly INError NError;

        public NakamaException(INError error) : base(error.Message)
        {
            NError = error;
        }
    }
}
