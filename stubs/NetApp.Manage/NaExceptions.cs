// Stand-in for the filer SDK's exceptions (NetApp.Manage), which no package registry serves: written from the
// calls LannoNex.NaWrapper makes. NaServer raises NaAuthException when the filer answers HTTP 401 and
// NaApiFailedException when the reply's results carry status "failed".
using System;

namespace NetApp.Manage
{
    public class NaAuthException : Exception
    {
        public NaAuthException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class NaApiFailedException : Exception
    {
        public NaApiFailedException(string message) : base(message)
        {
        }
    }
}
