/*
 * Receives messages of type T once subscribed through RegisterMessage.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Libraries.Bootstrapper.Contracts;

public interface IMessageHandler<in T> where T : MessageBase
{
    void OnMessageRecieved(T message);
}
