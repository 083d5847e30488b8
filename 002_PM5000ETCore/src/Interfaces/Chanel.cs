/*
 * Defines a disposable channel that is opened, closed and handed DataPack queries, with
 * ChanelStatus moving between closed, connecting and open. SendCommand returns nothing, so results
 * arrive through events: sent and received packs, opening, closing, connecting, a missing reply,
 * timeouts and errors carrying their Exception.
 */
using System;

namespace PM5000ET.Core.Interfaces
{
    public enum ChanelStatus
    {
        Disconnected, //Канал закрыт
        Connecting, //Происходит соединение
        Connected //Канал открыт
    }
    public interface IChanel : IDisposable
    {
        event EventHandler OnClose;
        event EventHandler OnOpen;
        event EventHandler<DataPack> OnReceived;
        event EventHandler<DataPack> OnReceivedBlock;
        event EventHandler<DataPack> OnSended;
        event EventHandler<Exception> OnTimeout;
        event EventHandler OnNotReply;
        event EventHandler<Exception> OnError;
        event EventHandler OnConnecting;

        ChanelStatus Status { get; }
        void Open();
        void Close();
        void SendCommand(DataPack pack);
    }
}
