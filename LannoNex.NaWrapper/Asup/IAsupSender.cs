/*
 * Abstractions for sending one log entry and for creating senders.
 */
namespace LannoNex.NaWrapper.Asup
{
    public interface IAsupSender
    {
        bool LogMessage(AsupLogParams asupLogParams);
    }

    public interface IAsupSenderFactory
    {
        IAsupSender Create();
    }
}
