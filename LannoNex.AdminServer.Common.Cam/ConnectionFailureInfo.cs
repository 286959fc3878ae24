/*
 * Pairs a candidate server with the outcome of trying to connect to it. The one-argument
 * constructor leaves the outcome unset, and ConnectionResult then creates and keeps a new default
 * Result on first read, so the getter never returns null.
 */
using LannoNex.PCAS.ServerInterface;

namespace LannoNex.AdminServer.Common.Cam
{
    public class ConnectionFailureInfo
    {
        private ServerInfo myServerInfo;

        private Result myResult;

        public ConnectionFailureInfo(ServerInfo serverInfo, Result result)
        {
            myServerInfo = serverInfo;
            myResult = result;
        }

        public ConnectionFailureInfo(ServerInfo serverInfo)
        {
            myServerInfo = serverInfo;
        }

        public ServerInfo Server
        {
            get 
            {
                return myServerInfo;
            }
        }

        public Result ConnectionResult
        {
            get
            {
                if (myResult == null)
                {
                    myResult = new Result();
                }

                return myResult;
            }
            set
            {
                myResult = value;
            }
        }
    }
}
