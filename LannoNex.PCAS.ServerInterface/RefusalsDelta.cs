/*
 * Remotable answer telling a client whether refusal records changed, with a message fixed when it
 * is built. As a MarshalByRefObject, it is reached by remote callers through a proxy, so each
 * property read is a call across the boundary.
 */
using LannoNex.AdminServer.Common.Tokeniser;

namespace LannoNex.PCAS.ServerInterface
{
    public class RefusalsDelta : System.MarshalByRefObject, IRefusalsDelta
    {
        public RefusalsDelta(bool hasChanged)
        {
            myHasChanged = hasChanged;
            // An empty string, never null, when nothing changed.
            myMessage = myHasChanged ? Expander.ExpandTokenisedString(TokenisedStrings.MSG_REFUSALS_CHANGED) : "";
        }

        #region IRefusalsDelta Members

        public string Message
        {
            get { return myMessage; }
        }

        public bool HasChanged
        {
            get { return myHasChanged; }
        }

        #endregion

        private string myMessage;
        private bool myHasChanged;
    }
}
